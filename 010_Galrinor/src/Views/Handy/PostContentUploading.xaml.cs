/*
 * MAUI code-behind for a content view whose constructor only builds its XAML layout.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Galrinor.Views.Handy
{
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PostContentUploading : Galrinor.Shared.ContentViewBase
{

    public PostContentUploading()
    {
        // Without this call, the children declared in the view's XAML are never created.
        this.InitializeComponent();
    }
}
}
