/*
 * A content view that colours its list from named style keys and keeps the view model's current
 * item centred in the list. It subscribes to whichever ChatPlotSettingModel becomes its binding
 * context and hands its text colour style on to that model. It scrolls whenever the model's
 * CurrentListItem changes or the view is given a non-zero height.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Microsoft.Maui.Controls.Xaml;

using Galrinor.Shared;

namespace Galrinor.Handy.Views.SharedParts;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ChatPlotSetting : ContentViewBase
{
    ChatPlotSettingModel _viewModel;
    string _backgroundColorStyle;
    string _textColorStyle;
    public ChatPlotSetting()
	{
		InitializeComponent();
	}

    internal ChatPlotSettingModel ViewModel => BindingContext as ChatPlotSettingModel;
    public string BackgroundColorStyle
    {
        get
        {
            return _backgroundColorStyle;
        }
        set
        {
            if (_backgroundColorStyle != value)
            {
                _backgroundColorStyle = value;
                // A null key leaves the list's existing background as it is. The looked-up style
                // value is cast to Color, so a key that resolves to anything else throws.
                if (value != null)
                {
                    listView.BackgroundColor = (Color)Galrinor.Shared.StyleUtil.GetValue(value);
                }
            }
        }
    }

    public string TextColorStyle
    {
        get
        {
            return _textColorStyle;
        }
        set
        {
            if (_textColorStyle != value)
            {
                _textColorStyle = value;
                // Without a model the value is only stored here, and OnBindingContextChanged
                // passes it on once a model is bound.
                if (ViewModel != null)
                {
                    ViewModel.ListItemTextColorStyle = value;
                }
            }
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        if (BindingContext is not null && BindingContext is ChatPlotSettingModel model)
        {
            // Unhook the previous model so its changes no longer scroll this view.
            if (_viewModel is not null)
            {
                _viewModel.PropertyChanged -= Vm_PropertyChanged;
            }

            _viewModel = BindingContext as ChatPlotSettingModel;

            if (_viewModel !=  null)
            {
                _viewModel.PropertyChanged += Vm_PropertyChanged;
                _viewModel.ListItemTextColorStyle = TextColorStyle;
            }

        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Scrolling is skipped while the view has no height, since there is nothing laid out to
        // scroll.
        if(height > 0)
        {
            ScrollToCurrentItem(false);
        }
    }

    void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ViewModel.CurrentListItem))
        {
            ScrollToCurrentItem(false);
        }
    }

    private void ScrollToCurrentItem(bool animated)
    {
        var model = BindingContext as ChatPlotSettingModel;
        if (model is not null && model.CurrentListItem is not null)
        {
            listView.ScrollTo(model.CurrentListItem, null, ScrollToPosition.Center, animated);
        }
    }
}
