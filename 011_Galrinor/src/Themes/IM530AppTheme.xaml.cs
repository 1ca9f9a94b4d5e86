/*
 * Resource dictionary whose entries come from its paired XAML, compiled at build time.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Galrinor.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IM530AppTheme : ResourceDictionary
    {
        public IM530AppTheme()
        {
            // Loads the XAML-defined resources; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
