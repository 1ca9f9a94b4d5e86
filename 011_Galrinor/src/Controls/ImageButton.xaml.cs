/*
 * An image button: the image is drawn on a Skia canvas and touch actions drive a highlight colour,
 * the Pressed and Released events and an optional command. Setting Source clears the cached bitmap
 * and asks the canvas to repaint. The paint handler decodes a StreamImageSource once and reuses
 * that bitmap on later paints. A press only highlights and raises Pressed when the command is
 * absent or can execute. Release or cancel restores the saved background colour.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System;
using System.Windows.Input;
using Galrinor.Effects.TouchTracking;
using Galrinor.Shared;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Plugin.XamarinUtil.Logging;
using Microsoft.Maui.Graphics;


namespace Galrinor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageButton : ContentViewBase
    {
        /// <summary>
        /// Raised from the touch handler. Pressed fires only when a press is accepted, but Released
        /// fires on every release, even after a refused press.
        /// </summary>
        public event EventHandler Pressed;
        public event EventHandler Released;
        public static readonly BindableProperty SourceProperty =
                    BindableProperty.Create(
                        propertyName: "Source",
                        returnType: typeof(ImageSource),
                        declaringType: typeof(ImageButton),
                        defaultValue: default(ImageSource),
                        propertyChanged: (bindable, oldValue, newValue) =>
                        {
                            // Routes bound values through the CLR setter so a binding change also
                            // clears the cached bitmap and schedules a repaint.
                            var control = (ImageButton)bindable;
                            control.Source = (ImageSource)(newValue);
                        });
        public static readonly BindableProperty ImageHeightProperty =
            BindableProperty.Create(
                propertyName: "ImageHeight",
                returnType: typeof(float),
                declaringType: typeof(ImageButton),
                defaultValue: 0.0f,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // A height of 0 means the image uses the full canvas clip height.
                    var control = (ImageButton)bindable;
                    control.ImageHeight = (float)newValue;
                });
        public static readonly BindableProperty ImageWidthProperty =
BindableProperty.Create(
    propertyName: "ImageWidth",
    returnType: typeof(float),
    declaringType: typeof(ImageButton),
    defaultValue: 0.0f,
    propertyChanged: (bindable, oldValue, newValue) =>
    {
        var control = (ImageButton)bindable;
        control.ImageWidth = (float)newValue;
    });

        public static readonly BindableProperty CommandProperty =
    BindableProperty.Create(
        propertyName: "Command",
        returnType: typeof(ICommand),
        declaringType: typeof(ImageButton),
        defaultValue: default(ICommand),
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = (ImageButton)bindable;
            control.Command = (ICommand)newValue;
        });

        public static readonly BindableProperty CommandParameterProperty =
    BindableProperty.Create(
        propertyName: "CommandParameter",
        returnType: typeof(object),
        declaringType: typeof(ImageButton),
        defaultValue: default(object),
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            var control = (ImageButton)bindable;
            control.CommandParameter = newValue;
        });
        /// <summary>
        /// Decoded bitmap reused by every paint until Source is set again.
        /// </summary>
        SKBitmap _bmp = null;
        /// <summary>
        /// Background colour saved on press so release or cancel can put it back.
        /// </summary>
        private Color _backgroundColor = Colors.Transparent;
        /// <summary>
        /// Set only when a press applied the highlight, so release or cancel restores a colour only
        /// after a press that changed it.
        /// </summary>
        private bool _highlighted = false;
        /// <summary>
        /// Static, so every ImageButton instance uses the same highlight colour.
        /// </summary>
        private static Color _heighLightColor = Color.FromArgb("#FF530D");

        /// <summary>
        /// Hides the base member named Source, so code that goes through a base-typed reference may
        /// not reach this property.
        /// </summary>
        public new ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set
            {
                SetValue(SourceProperty, value);
                // Dropping the cache makes the next paint decode the new source.
                _bmp = null;
                // The repaint is queued on the application dispatcher, and any exception from
                // InvalidateSurface is swallowed.
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    try
                    {
                        skiaCanvas.InvalidateSurface();
                    }
                    catch
                    {
                    }
                });
            }
        }
        public float ImageHeight
        {
            get { return (float)GetValue(ImageHeightProperty); }
            set
            {
                SetValue(ImageHeightProperty, value);
            }
        }
        public float ImageWidth
        {
            get { return (float)GetValue(ImageWidthProperty); }
            set
            {
                SetValue(ImageWidthProperty, value);
            }
        }
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        /// <summary>
        /// Applied around every bitmap draw in Paint. The constructor sets it to identity, so by
        /// default the image is drawn untransformed.
        /// </summary>
        private SKMatrix Matrix { get; set; }
        public ImageButton()
        {
            // Must run before skiaCanvas is used, because the handler subscription on the next
            // line needs the element that InitializeComponent creates.
            InitializeComponent();
            skiaCanvas.PaintSurface += SkiaCanvas_PaintSurface;
            this.Matrix = SKMatrix.CreateIdentity();
        }

        private void SkiaCanvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var c = e.Surface.Canvas;
            if (_bmp != null)
            {
                Paint(c, _bmp);
                return;
            }
            SKBitmap bmp = null;
            // Only stream sources are decoded. With any other source type, bmp stays null and
            // nothing is drawn.
            if (Source is StreamImageSource)
            {
                using (var cts = new System.Threading.CancellationTokenSource())
                {
                    // Blocks the paint handler until the stream task completes.
                    var s = ((StreamImageSource)this.Source).Stream(cts.Token).Result;
                    var skData = SKData.Create(s);
                    bmp = SKBitmap.Decode(skData);
                }
            }

            // If decoding fails, nothing is cached, so the next paint tries to decode again.
            if (bmp != null)
            {
                Paint(c, bmp);
                _bmp = bmp;
            }
        }
        private void Paint(SKCanvas canvas, SKBitmap bmp)
        {
            var imageRect = this.GetImageRect(canvas, bmp);
            // Save and Restore limit the matrix to this one draw, so later drawing on the canvas
            // is not transformed.
            canvas.Save();
            var m = this.Matrix;
            canvas.Concat(ref m);
            canvas.DrawBitmap(bmp, imageRect, null);
            canvas.Restore();
        }
        /// <summary>
        /// The image is stretched from the top-left corner into this rectangle. For example, with a
        /// 200×100 clip, ImageWidth 50 and ImageHeight 0, the rectangle is (0,0,50,100).
        /// </summary>
        private SKRect GetImageRect(SKCanvas canvas, SKBitmap bmp)
        {
            var imgHeight = canvas.LocalClipBounds.Height;
            var imgWidth = canvas.LocalClipBounds.Width;
            // Any non-zero value, including a negative one, overrides the clip size.
            if (this.ImageHeight != 0)
            {
                imgHeight = this.ImageHeight;
            }
            if (this.ImageWidth != 0)
            {
                imgWidth = this.ImageWidth;
            }
            var imageRect = new SKRect(
                0,
                0,
                imgWidth,
                imgHeight);
            return imageRect;
        }

        private void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            switch (args.Type)
            {
                case TouchActionType.Pressed:
                    EventLogger.LogTrace(nameof(GalrinorXamarinSDK), "ImageButton.Pressed");
                    if (Command != null)
                    {
                        // A refused press returns early, so there is no highlight, no saved colour
                        // and no Pressed event.
                        if (!Command.CanExecute(CommandParameter))
                            return;
                    }
                    // The current colour is saved before it is replaced by the highlight colour.
                    _backgroundColor = this.BackgroundColor;
                    this.BackgroundColor = _heighLightColor;
                    _highlighted = true;
                    Pressed?.Invoke(this, new EventArgs());
                    break;
                case TouchActionType.Moved:
                    break;
                case TouchActionType.Released:
                    // The saved colour is restored only when a highlight was applied on press.
                    if (_highlighted)
                    {
                        this.BackgroundColor = _backgroundColor;
                        // The saved colour is reset once it has been restored.
                        _backgroundColor = Colors.Transparent;
                        _highlighted = false;
                    }
                    // Raised before the command runs, whether or not a highlight was applied.
                    Released?.Invoke(this, new EventArgs());
                    if (Command != null)
                    {
                        // CanExecute is checked again at release, so the command may have become
                        // unavailable since the press.
                        if (Command.CanExecute(CommandParameter))
                            Command.Execute(CommandParameter);
                    }
                    break;
                case TouchActionType.Cancelled:
                    // A cancelled touch restores the background colour without running the command.
                    if (_highlighted)
                    {
                        this.BackgroundColor = _backgroundColor;
                        _backgroundColor = Colors.Transparent;
                        _highlighted = false;
                    }
                    break;
            }
        }
    }
}
