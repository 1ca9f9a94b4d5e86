/*
 * Resource dictionary whose XAML markup is compiled at build time and loaded by the constructor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System.Runtime.CompilerServices;

namespace Galrinor.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HandyAppTheme : ResourceDictionary
    {
        public HandyAppTheme()
        {
           // Loads the resources declared in the paired XAML; without this call the dictionary
           // stays empty.
           InitializeComponent();
        }
    }
}
