/*
 * Resource dictionary filled from its XAML, which is compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Galrinor.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhoneAppTheme : ResourceDictionary
    {
        public PhoneAppTheme()
        {
            // Loads the XAML-declared resources; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
