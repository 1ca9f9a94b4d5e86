// Stand-in for SkiaSharp.Views.Maui.Controls (not served): an SKCanvasView that, when its surface
// is invalidated, paints into a raster SKSurface of its size through the served SkiaSharp and
// raises PaintSurface with it. There is no screen to show the pixels on; touches reach Touch only
// when the host calls OnTouch (while EnableTouchEvents is set).
using Microsoft.Maui.Controls;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Released = 3,
    }

    public class SKTouchEventArgs : EventArgs
    {
        public bool Handled { get; set; }
        public SKTouchAction ActionType { get; }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Microsoft.Maui.Graphics.Color color) =>
            new SKColor((byte)(color.Red * 255), (byte)(color.Green * 255), (byte)(color.Blue * 255), (byte)(color.Alpha * 255));
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        public event EventHandler<SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SkiaSharp.Views.Maui.SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }

        public void InvalidateSurface()
        {
            int width = Math.Max(1, (int)Width), height = Math.Max(1, (int)Height);
            var info = new SKImageInfo(width, height);
            using var surface = SKSurface.Create(info);
            PaintSurface?.Invoke(this, new SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs(surface, info));
        }
    }
}
