/*
 * Code-behind for a MAUI resource dictionary whose XAML markup is compiled at build time.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Galrinor.Themes;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Styles : ResourceDictionary
{
    public Styles()
    {
        // Loads the entries declared in the paired XAML into this dictionary.
        InitializeComponent();
    }
}
