/*
 * Shows the end-call mode setting list, backed by an EndCallModeSettingContentViewModel created in
 * the constructor. Tapping a row runs that row's CheckCommand, and key events are handed to the
 * view model. When the view model's FocusedItem changes, the list scrolls so that row is centred.
 * Assigning BindingContext raises OnBindingContextChanged, which subscribes the view to the view
 * model's property changes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

using Galrinor;
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Views;



[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EndCallModeSettingContentView : ContentViewBase, IKeyEventHandler
{
    public EndCallModeSettingContentView()
    {
        InitializeComponent();

        BindingContext = new EndCallModeSettingContentViewModel();

        listView.ItemTapped += ListView_ItemTapped;
    }
    public int SelectedIndex
    {
        get
        {
            var vm = (EndCallModeSettingContentViewModel)BindingContext;
            // A missing selection and the first row both give 0: an item not in Items makes
            // IndexOf return -1, which falls through to 0.
            if (vm != null && vm.Items.IndexOf(vm.SelectedItem) > 0)
            {
                return vm.Items.IndexOf(vm.SelectedItem);
            }
            else
            {
                return 0;
            }
        }
    }
    void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        var item = (EndCallModeSettingContentViewModel.DisplayInfo)e.Item;
        // The tapped row is passed as its own command parameter.
        if (item.CheckCommand.CanExecute(item))
        {
            item.CheckCommand.Execute(item);
        }
    }
    public EndCallModeSettingContentViewModel ViewModel
    {
        get
        {
            return BindingContext as EndCallModeSettingContentViewModel;
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        ((EndCallModeSettingContentViewModel)this.BindingContext).PropertyChanged += Vm_PropertyChanged;
    }

    private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "FocusedItem")
        {
            var vm = (EndCallModeSettingContentViewModel)BindingContext;
            if (vm.FocusedItem != null)
            {
                listView.ScrollTo(vm.FocusedItem, ScrollToPosition.Center, false);
            }
        }
    }

    public bool OnKeyEvent(string keyEvent)
    {
        bool isHandled = false;
        // Returns the view model's result, and reports the event as unhandled when the binding
        // context is null or cannot handle keys.
        if (BindingContext != null && BindingContext is IKeyEventHandler)
        {
            isHandled = (BindingContext as IKeyEventHandler).OnKeyEvent(keyEvent);
            if (isHandled)
            {
                return true;
            }
        }

        return false;
    }
}
