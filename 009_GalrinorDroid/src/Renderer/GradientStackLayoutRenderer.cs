/*
 * Paints a vertical two-color gradient behind the children of a GradientStackLayout every time it
 * draws.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Galrinor.Controls;

namespace Galrinor.Droid.Renderer
{
    public class GradientStackLayoutRenderer : Microsoft.Maui.Controls.Handlers.Compatibility.VisualElementRenderer<GradientStackLayout>
    {
        public GradientStackLayoutRenderer(Context context) : base(context)
        {

        }

        protected override void DispatchDraw(Canvas canvas)
        {
            DisplayMetrics displaymetrics = this.Resources.DisplayMetrics;

            // The gradient length is the screen height in pixels times GradientRatio, not the
            // layout's height. Mirror reflects the gradient beyond that length. With a 2000-pixel
            // screen and a ratio of 0.5, the colors run from start to end over pixels 0–1000 and
            // back over 1000–2000.
            LinearGradient linearGradient = new LinearGradient(0, 0, 
                                                               0, displaymetrics.HeightPixels * Element.GradientRatio,
                                                               Element.StartColor.ToAndroid(),
                                                               Element.EndColor.ToAndroid(),
                                                               Shader.TileMode.Mirror);

            Paint paint = new Paint {
                Dither = true
            };

            paint.SetShader(linearGradient);
            canvas.DrawPaint(paint);

            // Drawing the children after the fill keeps them on top of the gradient.
            base.DispatchDraw(canvas);
        }
    }
}
