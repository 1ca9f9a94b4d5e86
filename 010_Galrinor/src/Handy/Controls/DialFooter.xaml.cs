/*
 * Code-behind for a MAUI view whose content is declared in its XAML, compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;

namespace Galrinor.Handy.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialFooter : ContentViewBase
    {

        public DialFooter()
        {
            // Builds the XAML-declared content; without this call the view shows nothing.
            InitializeComponent();
        }
    }
}
