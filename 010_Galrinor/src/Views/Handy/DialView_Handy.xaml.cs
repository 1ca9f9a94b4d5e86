/*
 * Pairs a dial input with a contact list. When the binding context becomes a DialViewModel, each
 * child view gets its own sub-view-model. Tapping a contact fills the dialed number from that
 * entry and then runs the call command.
 */
namespace Galrinor.Views.Handy {
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;
    using Galrinor.Shared;

    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class DialView_Handy : Galrinor.Shared.ContentViewBase {
        public DialView_Handy() {
            this.InitializeComponent();
            this.imgList.Source = ImageSource.FromResource("Galrinor.Images.phone.list.png", (System.Reflection.Assembly)null);
            // Subscribed once here, so a tap can start a call without any further setup.
            this.contactList.ItemTapped += this.ListView_ItemTapped;
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            // Children are rebound only for a DialViewModel; any other context leaves their
            // previous bindings untouched.
            if (this.BindingContext != null
                && this.BindingContext is DialViewModel) {
                this.dialInputView.BindingContext = ((DialViewModel)this.BindingContext).DialInputViewModel;
                this.contactList.BindingContext = ((DialViewModel)this.BindingContext).ContactListViewModel;
            }
        }


        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            var listItem = e.Item;

            // Taps are ignored unless the view is bound to a DialViewModel.
            if (this.BindingContext is DialViewModel) {
                var dialViewModel = (DialViewModel)this.BindingContext;

                // Every tapped item is cast to ListItem, so the list must only contain ListItem
                // entries.
                if (((Galrinor.Handy.Views.SharedParts.ContactListModel.ListItem)listItem).Item is Plugin.Galrinor.Models.UserAgent) {
                    dialViewModel.DialInputViewModel.PeerNo = ((Plugin.Galrinor.Models.UserAgent)((Galrinor.Handy.Views.SharedParts.ContactListModel.ListItem)listItem).Item).Cd.ToString();
                }
                else if (((Galrinor.Handy.Views.SharedParts.ContactListModel.ListItem)listItem).Item is Plugin.Galrinor.Models.Group) {
                    dialViewModel.DialInputViewModel.PeerNo = ((Plugin.Galrinor.Models.Group)((Galrinor.Handy.Views.SharedParts.ContactListModel.ListItem)listItem).Item).Cd.ToString();
                }
                else {
                    // Entries that are neither users nor groups fall back to their display text.
                    dialViewModel.DialInputViewModel.PeerNo = ((Galrinor.Handy.Views.SharedParts.ContactListModel.ListItem)listItem).DisplayName;
                }

                // The call is placed only when the command reports it can execute.
                if (dialViewModel.CallCommand.CanExecute(string.Empty)) {
                    dialViewModel.CallCommand.Execute(string.Empty);
                }
            }
        }
    }
}
