/*
 * Shows a selectable list for a fixed-number setting, backed by an
 * EndCallFixedNumSettingContentViewModel that is built from the given type and number. Taps run
 * the tapped item's check command, and key events are passed on to the view model. The list
 * scrolls to keep the selected item, or later the focused item, centred. Setting the binding
 * context in the constructor also hooks the view model's property changes through
 * OnBindingContextChanged.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

using Plugin.Galrinor;

using Galrinor.Shared;

namespace Galrinor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EndCallFixedNumSettingContentView : ContentViewBase, IKeyEventHandler
    {
        public EndCallFixedNumSettingContentView(CallFixedSettingType fixedType, string fixedNum)
        {
            this.InitializeComponent();

            BindingContext = new EndCallFixedNumSettingContentViewModel(fixedType, fixedNum);
            listView.ItemTapped += ListView_ItemTapped;

            var vm = (EndCallFixedNumSettingContentViewModel)BindingContext;
            // The scroll is not animated, so an existing selection starts centred. With no
            // selection, the list keeps its starting position.
            if(vm.SelectedItem != null)
            {
                listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
            }
        }

        public int SelectedIndex
        {
            get
            {
                var vm = (EndCallFixedNumSettingContentViewModel)BindingContext;
                if(vm != null)
                {
                    // IndexOf gives -1 when the selection is not in Items. Both -1 and 0 fall
                    // through to return 0, so no selection also reports index 0.
                    if(vm.Items.IndexOf(vm.SelectedItem) > 0)
                    {
                        return vm.Items.IndexOf(vm.SelectedItem);
                    }
                }
                return 0;
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (EndCallFixedNumSettingContentViewModel.DisplayInfo)e.Item;

            // The tap has an effect only when the item's command allows it for that item.
            if (item.CheckCommand.CanExecute(item))
            {
                item.CheckCommand.Execute(item);
            }
        }

        public EndCallFixedNumSettingContentViewModel ViewModel => BindingContext as EndCallFixedNumSettingContentViewModel;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ((EndCallFixedNumSettingContentViewModel)BindingContext).PropertyChanged += Vm_PropertyChanged;
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(EndCallFixedNumSettingContentViewModel.FocusedItem))
            {
                var vm = (EndCallFixedNumSettingContentViewModel)BindingContext;
                // A null focus leaves the scroll position unchanged.
                if (vm.FocusedItem != null)
                {
                    listView.ScrollTo(vm.FocusedItem, ScrollToPosition.Center, false);
                }
            }
        }

        public bool OnKeyEvent(string keyEvent)
        {
            var result = false;

            // Returns true only when the view model handled the key. Otherwise it returns false,
            // so the caller can handle the key.
            if (BindingContext != null && BindingContext is IKeyEventHandler)
            {
                //親(vm)⇒子(m)にキーイベント
                result = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                if (result == true)
                {
                    return result;
                }
            }

            return false;
        }
    }
}
