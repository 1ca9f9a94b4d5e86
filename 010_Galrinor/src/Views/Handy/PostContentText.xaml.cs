/*
 * Code-behind for a XAML-defined view whose markup is compiled and loaded at construction.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Galrinor.Views.Handy;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PostContentText : Galrinor.Shared.ContentViewBase
{
    public PostContentText()
    {
        InitializeComponent();
    }
}
