/*
 * Header view that makes its own model the binding context and exposes it typed.
 */
using Galrinor.Shared;

namespace Galrinor.Handy.Views.SharedParts;

public partial class MainViewHeader : ContentViewBase
{
    public MainViewHeader()
    {
        InitializeComponent();
        BindingContext = new MainViewHeaderModel();
    }

    /// <summary>
    /// Returns null if BindingContext is later replaced by another type.
    /// </summary>
    internal MainViewHeaderModel ViewModel => BindingContext as MainViewHeaderModel;
}
