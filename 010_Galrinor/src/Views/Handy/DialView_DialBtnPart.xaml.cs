/*
 * Code-behind for a XAML content view; its constructor only loads the markup-defined layout.
 */
using Galrinor.Controls;
using Galrinor.Shared;


namespace Galrinor.Views.Handy;

public partial class DialView_DialBtnPart : ContentViewBase
{
    public DialView_DialBtnPart()
    {
        InitializeComponent();
    }
}
