// Stand-in for FFImageLoading.Maui (not served): CachedImage is a plain MAUI Image.
using Microsoft.Maui.Controls;

namespace FFImageLoading.Maui
{
    public class CachedImage : Image
    {
    }
}
