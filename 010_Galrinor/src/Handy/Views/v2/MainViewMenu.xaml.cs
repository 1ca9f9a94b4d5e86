/*
 * Keeps a MAUI list view in step with a MainViewMenuModel binding context: it scrolls to the
 * selected item and makes the list re-measure its height when the model raises ResetListItem or
 * its item collection changes. The handlers are hooked up whenever the binding context changes.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;

namespace Galrinor.Handy.Views.v2;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainViewMenu : ContentViewBase
{
    MainViewMenuModel _viewModel;

    public MainViewMenu()
    {
        InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // A binding context of any other type leaves the current model and its handlers unchanged.
        if (BindingContext != null
            && BindingContext is MainViewMenuModel)
        {
            // Removes the previous model's PropertyChanged handler, so a replaced model can no
            // longer scroll this list.
            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= Vm_PropertyChanged;
            }

            _viewModel = (BindingContext as MainViewMenuModel);

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += Vm_PropertyChanged;
                if(_viewModel.ListItems != null)
                {
                    _viewModel.ListItems.CollectionChanged += ListItems_CollectionChanged;
                }
            }
        }
    }

    void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        MainViewMenuModel vm = (BindingContext as MainViewMenuModel);

        if(e.PropertyName == (nameof(vm.SelectedListItem)))
        {
            if(vm != null && vm.SelectedListItem != null)
            {
                // Centers the selected item without animation, so the jump is immediate.
                listView.ScrollTo(vm.SelectedListItem, position: Microsoft.Maui.Controls.ScrollToPosition.Center, animate: false);
            }
        }

        if(e.PropertyName == (nameof(vm.ResetListItem)))
        {
            // Setting 0 and then -1 (MAUI's unset value) changes the height, which makes the list
            // re-measure to fit its content.
            listView.HeightRequest = 0;
            listView.HeightRequest = -1;
        }
    }

    void ListItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // This is the same re-measure step as for ResetListItem, run on every change to the items.
        listView.HeightRequest = 0;
        listView.HeightRequest = -1;
    }
}
