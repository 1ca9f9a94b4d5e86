/*
 * Shows a list of groups in which tapping an item runs that item's own command, keeps the selected
 * or focused item scrolled into view, and passes key events to its view model. Setting
 * BindingContext in the constructor raises OnBindingContextChanged, which subscribes to focus
 * changes before the first scroll.
 */
using Microsoft.Maui.Controls.Xaml;
using System;
using Galrinor.Controls;
using Galrinor.Shared;

namespace Galrinor.Views;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainGroupSettingContentView : ContentViewBase, IKeyEventHandler
{
    public MainGroupSettingContentView(string[] groups, int defaultIndex)
    {
        InitializeComponent();

        BindingContext = new MainGroupSettingContentViewModel(groups, defaultIndex);

        listView.ItemTapped += ListView_ItemTapped;

        var vm = (MainGroupSettingContentViewModel)BindingContext;

        if (vm.SelectedItem != null)
        {
            listView.ScrollTo(vm.SelectedItem, ScrollToPosition.MakeVisible, false);
        }
    }
    public int SelectedIndex
    {
        get
        {
            var vm = (MainGroupSettingContentViewModel)BindingContext;

            // IndexOf gives -1 when the selected item is missing or null, so a missing view model,
            // a missing item and the first item all yield 0.
            if (vm is null || vm.Items.IndexOf(vm.SelectedItem) <= 0)
            {
                return 0;
            }
            else
            {
                return vm.Items.IndexOf(vm.SelectedItem);
            }
        }
    }

    private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        var item = (MainGroupSettingContentViewModel.DisplayInfo)e.Item;
        // The tapped item is both the command's owner and its parameter, and it runs only if
        // CanExecute allows it.
        if (item.CheckCommand.CanExecute(item))
        {
            item.CheckCommand.Execute(item);
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        ((MainGroupSettingContentViewModel)BindingContext).PropertyChanged += Vm_PropertyChanged;

    }

    private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only FocusedItem changes scroll the list, and a null focus leaves the scroll position as
        // it is.
        if (e.PropertyName == nameof(MainGroupSettingContentViewModel.FocusedItem))
        {
            var vm = (MainGroupSettingContentViewModel)BindingContext;
            if (vm.FocusedItem != null)
            {
                listView.ScrollTo(vm.FocusedItem, ScrollToPosition.MakeVisible, false);
            }
        }
    }

    public bool OnKeyEvent(string keyEvent)
    {
        bool retVal = false;
        // Returns true only when the view model handles keys and reports this key as handled, so
        // the caller can process any other key.
        if (BindingContext is not null)
        {
            if (BindingContext is IKeyEventHandler viewModel)
            {
                retVal = viewModel.OnKeyEvent(keyEvent);

                if (retVal)
                {
                    return retVal;
                }
            }
        }

        return false;

    }
}
