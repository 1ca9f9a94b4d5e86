/*
 * Code-behind for a content view whose layout is built entirely by the compiled XAML that
 * InitializeComponent loads.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Galrinor.Shared.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashView : ContentView
    {
        public SplashView()
        {
            InitializeComponent();
        }
    }
}
