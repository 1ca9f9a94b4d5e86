/*
 * Keeps a shared list view scrolled to the bound model's selected item and applies style-based
 * colors to it. When the binding context becomes an MLocaBizStateModel, the view unsubscribes from
 * the previous model, subscribes to the new one and copies its text color style into it. A
 * SelectedListItem change, or a size allocation with positive height, then centers the selected
 * item through the application dispatcher.
 */
namespace Galrinor.Handy.Views.SharedParts;

using System.ComponentModel;
using Galrinor.Shared;

public partial class MLocaBizState : ContentViewBase
{
    #region Private Fields
    private MLocaBizStateModel? _viewModel;
    private string? _backgroundColorStyle;
    private string? _textColorStyle;
    #endregion

    #region Constructor
    public MLocaBizState()
    {
        InitializeComponent();
    }
    #endregion

    #region Properties
    internal MLocaBizStateModel? ViewModel
    {
        get { return BindingContext as MLocaBizStateModel; }
    }

    public string? BackgroundColorStyle
    {
        get => _backgroundColorStyle;
        set
        {
            if (_backgroundColorStyle != value)
            {
                _backgroundColorStyle = value;
                if (value != null)
                {
                    // Only a non-null key is looked up, so setting null keeps the current
                    // background color; the style value is cast directly to Color.
                    listView.BackgroundColor = (Color)StyleUtil.GetValue(value);
                }
            }
        }
    }

    public string? TextColorStyle
    {
        get => _textColorStyle;
        set
        {
            if (_textColorStyle != value)
            {
                _textColorStyle = value;
                // With no model bound yet, the value is only stored; OnBindingContextChanged
                // copies it into the model once one arrives.
                if (ViewModel != null)
                {
                    ViewModel.ListItemTextColorStyle = value;
                }
            }
        }
    }
    #endregion

    #region Overrides
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // A context of another type leaves the previous model's subscription and _viewModel in
        // place.
        if (BindingContext != null
            && BindingContext is MLocaBizStateModel)
        {
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= Vm_PropertyChanged;
            }
            _viewModel = BindingContext as MLocaBizStateModel;
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += Vm_PropertyChanged;
                _viewModel.ListItemTextColorStyle = TextColorStyle;
            }
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // A zero height skips the scroll, since nothing of the list is visible yet.
        if (height > 0)
        {
            ScrollToCurrentItem(false);
        }
    }
    #endregion

    #region Private methods
    private void Vm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MLocaBizStateModel.SelectedListItem))
        {
            ScrollToCurrentItem(false);
        }
    }

    /// <summary>
    /// Both callers pass false, so centering is always unanimated.
    /// </summary>
    private void ScrollToCurrentItem(bool animated)
    {
        if (BindingContext is MLocaBizStateModel vm && vm.SelectedListItem != null)
        {
            // The model captured here is used even if the binding context changes before the
            // queued scroll runs.
            Application.Current!.Dispatcher.Dispatch(() =>
            {
                listView.ScrollTo(vm.SelectedListItem, position: ScrollToPosition.Center, animate: animated);
            });
        }
    }
    #endregion
}
