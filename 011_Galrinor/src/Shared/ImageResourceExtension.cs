/*
 * XAML markup extension that turns its Source string into an ImageSource loaded from an embedded
 * resource.
 */
using System;

namespace Galrinor.Shared
{
    // You exclude the 'Extension' suffix when using in Xaml markup
    [Microsoft.Maui.Controls.ContentProperty("Source")]
    public class ImageResourceExtension : Microsoft.Maui.Controls.Xaml.IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                // A missing Source yields no image instead of an exception.
                return null;
            }

            // Source must be the embedded resource's manifest name.
            var imageSource = Microsoft.Maui.Controls.ImageSource.FromResource(Source);

            return imageSource;
        }
    }
}
