/*
 * Shows a list for picking an end-call fixed setting, built from the call mode, fixed type and
 * number passed to the constructor, and keeps the list in step with its view model. Assigning the
 * view model as binding context also subscribes to its property changes, so any later change of
 * the focused item scrolls that item to the centre. Taps run the tapped item's check command. Key
 * events go to the view model, whose answer decides whether the key counts as handled.
 */
using Plugin.Galrinor;
using Galrinor.Shared;
using Microsoft.Maui.Controls;

namespace Galrinor.Views
{
    public partial class EndCallFixedSettingContentView : ContentViewBase, IKeyEventHandler
    {
        public EndCallFixedSettingContentView(CallSettingMode callMode, CallFixedSettingType fixedType, string fixedNum)
        {
            InitializeComponent();

            // Setting BindingContext here runs OnBindingContextChanged, which hooks
            // Vm_PropertyChanged before any focus change can happen.
            BindingContext = new EndCallFixedSettingContentViewModel(callMode, fixedType, fixedNum);

            listView.ItemTapped += ListView_ItemTapped;

            var vm = BindingContext as EndCallFixedSettingContentViewModel;
            if (vm.SelectedItem != null)
            {
                listView.ScrollTo(vm.SelectedItem, ScrollToPosition.Center, false);
            }
        }

        public int SelectedIndex
        {
            get
            {
                var vm = BindingContext as EndCallFixedSettingContentViewModel;
                // A missing selection makes IndexOf return -1; that case and index 0 both fall
                // through to return 0.
                if (vm != null && vm.Items.IndexOf(vm.SelectedItem) > 0)
                {
                    return vm.Items.IndexOf(vm.SelectedItem);
                }
                return 0;
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var info = e.Item as EndCallFixedSettingContentViewModel.DisplayInfo;

            // The command is run only when it accepts this item.
            if (info.CheckCommand.CanExecute(info))
            {
                info.CheckCommand.Execute(info);
            }
        }

        public EndCallFixedSettingContentViewModel ViewModel => BindingContext as EndCallFixedSettingContentViewModel;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            (BindingContext as EndCallFixedSettingContentViewModel).PropertyChanged += Vm_PropertyChanged;
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EndCallFixedSettingContentViewModel.FocusedItem))
            {
                var viewModel = BindingContext as EndCallFixedSettingContentViewModel;
                if (viewModel.FocusedItem != null)
                {
                    listView.ScrollTo(viewModel.FocusedItem, ScrollToPosition.Center, false);
                }
            }
        }

        public bool OnKeyEvent(string keyEvent)
        {
            bool ret = false;

            // The result is true only when a bound view model that handles keys reports the key as
            // handled; every other case returns false.
            if (BindingContext != null)
            {
                if (BindingContext is IKeyEventHandler)
                {
                    ret = ((IKeyEventHandler)BindingContext).OnKeyEvent(keyEvent);
                    if (ret == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
