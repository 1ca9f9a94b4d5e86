using System.Windows.Input;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Galrinor.Shared;

namespace Galrinor.Controls;

/// <summary>
/// Extended ImageButton which loads from an SKBitmap source, which
/// allows it to support extended image types.  The user can also
/// provide their own event handlers which get activated when the
/// user presses and releases the (invisible) underlying button.
/// </summary>
public partial class ImageButton2 : ContentViewBase
{
    /// <summary>
    /// This holds the decoded form of Source. Null means the image has not been decoded yet, or
    /// Source changed since the last decode.
    /// </summary>
    SKBitmap _bmp = null;

    /// <summary>
    /// Declare a property called "Source", so the owner of the
    /// SKImageButton instance can assign a new image source to that
    /// parameter.  Responds to the Source member of this class,
    /// which has implementations for both the "get" and "set"
    /// operations.
    /// </summary>
    public static readonly BindableProperty SourceProperty =
    BindableProperty.Create(nameof(Source), typeof(ImageSource),
        typeof(ImageButton2), null, BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            var ctrl = (ImageButton2)bindable;
            // Routing the change through the Source setter clears the cached bitmap and queues a
            // repaint. The nested SetValue does not recurse, because the value is already stored
            // and an unchanged value raises no propertyChanged.
            ctrl.Source = (ImageSource)newValue;
        });

    /// <summary>
    /// Class constructor.
    /// </summary>
    public ImageButton2()
    {
        // This must run first, because it creates skiaCanvas and btn, which the handlers below
        // attach to.
        InitializeComponent();

        // Associate the SkiaCanvas paint event with an event handler
        // function within the ContentView for the SKImageButton.
        skiaCanvas.PaintSurface += SkiaCanvas_PaintSurface;

        // Respond to the Clicked, Pressed, and Released events for
        // the underlying (invisible) Button instance.
        btn.Clicked += Btn_Clicked;
        btn.Pressed += Btn_Pressed;
        btn.Released += Btn_Released;
    }

    /// <summary>
    /// Property for the user to assign the data to be used to
    /// create the image for this instance.
    /// </summary>
    public ImageSource Source
    {
        get { return (ImageSource)GetValue(SourceProperty); }
        set
        {
            SetValue(SourceProperty, value);
            // Dropping the cached bitmap forces the next paint to decode the new source instead of
            // redrawing the old image.
            _bmp = null;

            // Force the SKImageButton instance to repaint itself,
            // so the new imagery shows up right away. The UI update
            // must be performed within the native UI context, so
            // we use a Dispatch call and a lambda expression.
            //
            // The call to InvalidateSurface() can fail with a null
            // pointer exception if it takes too long to manipulate
            // the bitmapped image. We thus catch the exception,
            // since being unable to repaint the underlying image
            // may not necessarily be a catastrophe.
            Application.Current.Dispatcher.Dispatch(() =>
            {
                try
                {
                    // Any exception here is discarded, so a failed repaint leaves the previous
                    // imagery on screen.
                    skiaCanvas.InvalidateSurface();
                }
                catch { }
            });
        }
    }

    /// <summary>
    /// Property for the user to assign their own command to the
    /// SKImageButton instance we are defining.
    /// </summary>
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand),
            typeof(ImageButton2), null, BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var ctrl = (ImageButton2)bindable;
                // As with Source, the setter forwards the command to the inner button. The nested
                // SetValue stores the same value, so it raises no further change.
                ctrl.Command = (ICommand)newValue;
            });

    /// <summary>
    /// Property for the user to assign their own command to the
    /// SKImageButton. We are responding to Clicked events in
    /// the underlying (invisible) button instance, and
    /// passing them back through to our owner.
    /// </summary>
    public ICommand Command
    {
        get { return (ICommand)GetValue(CommandProperty); }
        set
        {
            SetValue(CommandProperty, value);
            // Taps on the invisible button execute this command directly. Clicked is still raised
            // alongside it.
            btn.Command = value;
        }
    }

    /// <summary>
    /// This event is for the application to monitor when the
    /// user clicks the button. We re-map the callback to
    /// that event here.
    /// </summary>
    public event EventHandler Clicked;

    /// <summary>
    /// Event handler for the underlying (invisible) button
    /// being "clicked". This causes the mapped "Clicked" event,
    /// which the class owner is watching for, to be triggered.
    /// </summary>
    /// <param name="sender">Button that was pressed.</param>
    /// <param name="e">Associated event arguments.</param>
    void Btn_Clicked(object sender, EventArgs e)
    {
        // The sender passed on is this control rather than the inner button.
        Clicked?.Invoke(this, e);
    }

    /// <summary>
    /// This event occurs when the button is pressed.
    /// </summary>
    public event EventHandler Pressed;

    /// <summary>
    /// Event handler for the underlying (invisible) button
    /// being pressed. This causes the mapped "Pressed"
    /// event, which the class owner is watching for, to be
    /// triggered.
    /// </summary>
    /// <param name="sender">Button that was pressed.</param>
    /// <param name="e">Associated event arguments.</param>
    void Btn_Pressed(object sender, EventArgs e)
    {
        Pressed?.Invoke(this, e);
    }

    /// <summary>
    /// This event occurs when the pressed button is "raised" or
    /// "unpressed". Unlike the Clicked event, this event can occur
    /// if the pressed button is moved off of the button's bounds.
    /// </summary>
    public event EventHandler Released;

    /// <summary>
    /// Event handler for the underlying (invisible) button
    /// being released. This causes the mapped "Released"
    /// event, which the class owner is watching for, to be triggered.
    /// </summary>
    /// <param name="sender">Button that was pressed.</param>
    /// <param name="e">Associated event arguments.</param>
    void Btn_Released(object sender, EventArgs e)
    {
        Released?.Invoke(this, e);
    }

    /// <summary>
    /// Event handler to react to an attempt to paint this
    /// control. The source image data is decoded into a bitmap
    /// (or a previously decoded bitmap is re-used), and the
    /// bitmap is drawn over all of the canvas available to us.
    /// </summary>
    /// <param name="sender">Object that is trying to be painted.</param>
    /// <param name="e">Associated event arguments, including the canvas.</param>
    void SkiaCanvas_PaintSurface(object sender,
        SKPaintSurfaceEventArgs e)
    {
        SKCanvas canvas = e.Surface.Canvas;
        // The clip bounds are the destination rectangle, so the bitmap is stretched to fill the
        // clip area without keeping its aspect ratio.
        SKRect dirtyRect = canvas.LocalClipBounds;

        // If we have re-used the ImageSource we may already have converted
        // its image data to an SKBitmap, so we only need to paint that.
        if(_bmp != null)
        {
            // This redraws the bitmap cached by an earlier paint, so the source stream is not
            // decoded again on each repaint.
            canvas.DrawBitmap(_bmp, dirtyRect);
            return;
        }

        // Otherwise, we'll convert now...
        SKBitmap bmp = null;

        // Assume the incoming ImageSource contains a StreamImageSource.
        if (Source is StreamImageSource source)
        {
            using(var tokenSource = new CancellationTokenSource())
            {
                // The stream is waited on synchronously because the bitmap must be drawn before
                // this handler returns.
                Stream stream = source.Stream(tokenSource.Token).Result;
                SKData data = SKData.Create(stream);
                // Decode yields null for data it cannot read. Nothing is drawn then, and _bmp
                // stays null, so every later paint tries again.
                bmp = SKBitmap.Decode(data);
                if(bmp != null)
                    canvas.DrawBitmap(bmp, dirtyRect);
            }
        }

        // Save the bitmap in case we re-use the image
        if(bmp != null)
            _bmp = bmp;
    }
}
