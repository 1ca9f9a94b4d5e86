/*
 * Common base ContentView whose constructor only loads its compiled XAML; dialog validators
 * receive content typed as this.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Galrinor.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentViewBase : ContentView
    {
        public ContentViewBase()
        {
            InitializeComponent();
        }
    }
}
