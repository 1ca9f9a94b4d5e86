// Stand-in for Bertuzzi.MAUI.PinchZoomImage (not served): PinchZoom is a ContentView holding its
// content; there is no touch screen to pinch on.
using Microsoft.Maui.Controls;

namespace Bertuzzi.MAUI.PinchZoomImage
{
    public class PinchZoom : ContentView
    {
    }
}
