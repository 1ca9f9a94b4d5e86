/*
 * Shows a XAML-compiled dial input control that keeps its binding context as a typed view model
 * and disposes the previous one each time the context changes.
 */
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;

namespace Galrinor.Handy.Views.SharedParts;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DialInputView : ContentViewBase
{
    private DialInputViewModel? _viewModel;

    public DialInputView()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // The view disposes the view model it held before replacing it; a context that is not a
        // DialInputViewModel leaves the field null.
        _viewModel?.Dispose();
        _viewModel = this.BindingContext as DialInputViewModel;
    }

    internal DialInputViewModel? ViewModel
    {
        get
        {
            return _viewModel;
        }
    }
}
