/*
 * Draws a FloatingActionButton element as a Material floating action button and keeps its tint and
 * icon in step with the element's properties. It raises the element's click on touch-down.
 * OnElementChanged builds the native button and registers this renderer as its touch listener.
 * OnElementPropertyChanged later updates that same Control, so it relies on the setup having run.
 * Both paths load the icon synchronously through FileImageSourceService.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Android.Content;
using Android.Views;
using Android.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Graphics;
using Galrinor.Controls;
using Button=Microsoft.Maui.Controls.Button;
using Colors=Microsoft.Maui.Graphics.Colors;
using Color=Microsoft.Maui.Graphics.Color;
using Debug=System.Diagnostics.Debug;

namespace Galrinor.Droid.Renderer
{
    public class FloatingActionButtonRenderer : Microsoft.Maui.Controls.Handlers.Compatibility.ViewRenderer<FloatingActionButton, Google.Android.Material.FloatingActionButton.FloatingActionButton>, global::Android.Views.View.IOnTouchListener
    {
        public FloatingActionButtonRenderer(Context context) : base(context) { }
        protected override void OnElementChanged(ElementChangedEventArgs<FloatingActionButton> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
            {
                return;
            }

            var button = new Google.Android.Material.FloatingActionButton.FloatingActionButton(Context)
            {
                BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(Element.ButtonColor.ToAndroid()),

            };
            // Clearing the image tint keeps the icon's own colors.
            button.ImageTintList = null;

            // If the ImageSource is not a file source, the hard cast throws. The message is
            // written to the console and the button is still created, just without an icon.
            try
            {
                var fileImageSource = (FileImageSource)((Button)Element).ImageSource;
                string file = fileImageSource?.File;

                if (!String.IsNullOrEmpty(file))
                {
                    FileImageSourceService service = new FileImageSourceService();
                    var drawable = service.GetDrawableAsync(((Button)Element).ImageSource, Context, CancellationToken.None).Result;

                    if (drawable != null && drawable.Value != null)
                    {
                        button.SetImageDrawable(drawable.Value);
                        button.SetScaleType(ImageView.ScaleType.FitCenter);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message ?? "");

            }

            button.SetOnTouchListener(this);

            // Hands the button to the base renderer as Control, which the later members use.
            SetNativeControl(button);

        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Raises the button above sibling views after every layout pass so other content does
            // not cover it.
            this.Control.BringToFront();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var fab = Control;
            if (e.PropertyName == nameof(Element.ButtonColor))
            {
                fab.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(Element.ButtonColor.ToAndroid());
            }
            if (e.PropertyName == nameof(Element.ImageSource))
            {
                // This path uses a soft cast, so a non-file source is ignored and the previous
                // icon stays.
                var fileImageSource = ((Button)Element).ImageSource as FileImageSource;
                string file = fileImageSource?.File;

                if (! String.IsNullOrEmpty(file))
                {
                    FileImageSourceService service = new FileImageSourceService();
                    var drawable = service.GetDrawableAsync(((Button)Element).ImageSource, Context, CancellationToken.None).Result;

                    if (drawable != null && drawable.Value != null)
                    {
                        fab.SetImageDrawable(drawable.Value);
                        fab.SetScaleType(ImageView.ScaleType.FitCenter);
                    }
                }
            }

            // A cleared BackgroundColor is replaced with Transparent. That assignment raises this
            // handler again, this time with a non-null value.
            if(e.PropertyName == nameof(Element.BackgroundColor) && Element.BackgroundColor == null) {
                Element.BackgroundColor = Colors.Transparent;

            }
            // Any exception from the base property handling is discarded.
            try { 
                base.OnElementPropertyChanged(sender, e);
            } catch { }
        }

        public bool OnTouch(global::Android.Views.View v, MotionEvent e)
        {
            // The click is sent on press rather than on release. The return value comes from this
            // renderer's OnTouchEvent, not from the button's.
            if (e.Action == MotionEventActions.Down)
            {
                ((IButtonController)Element).SendClicked();
            }
            return (base.OnTouchEvent(e));
        }
    }
}
