/*
 * Connects a list to the bound chat-group view model in both directions. A tapped list item is
 * passed to the model's ShowChatCommand. When the model's SelectedItem changes, the list scrolls
 * to that item. The PropertyChanged subscription is made whenever the binding context becomes a
 * ChatGroupViewModel.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;

namespace Galrinor.Views.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatGroupView : ContentViewBase
    {
        public ChatGroupView()
        {
            InitializeComponent();

            // Taps are handled here in code rather than by binding, so the command receives the
            // tapped item itself.
            listView.ItemTapped += ListView_ItemTapped;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = (BindingContext as ChatGroupViewModel);
            if (vm == null)
                return;
            // Lets Vm_PropertyChanged react when the model changes SelectedItem.
            vm.PropertyChanged += Vm_PropertyChanged;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item;
            if (BindingContext is ChatGroupViewModel)
            {
                var vm = (BindingContext as ChatGroupViewModel);
                // Checks CanExecute first, so a tap the command rejects does nothing.
                if (vm.ShowChatCommand.CanExecute(item))
                {
                    vm.ShowChatCommand.Execute(item);
                }
            }
        }

        private void Vm_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                var vm = (BindingContext as ChatGroupViewModel);
                // A cleared selection leaves the scroll position as it is.
                if (vm.SelectedItem != null)
                {
                    // Centres the selected item without animation.
                    listView.ScrollTo(vm.SelectedItem,
                        ScrollToPosition.Center, false);
                }
            }
        }
    }
}
