/*
 * Code-behind for a content view whose XAML is compiled at build time; construction only loads
 * that markup.
 */
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

using Galrinor.Shared;
using Galrinor.Controls;

namespace Galrinor.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginView : ContentViewBase
{


    public LoginView()
    {
        // Creates the XAML-declared elements; named controls stay null until this runs.
        InitializeComponent();
    }
}
