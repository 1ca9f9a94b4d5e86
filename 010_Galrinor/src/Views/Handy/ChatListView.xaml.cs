using Galrinor.Shared;

namespace Galrinor.Views.Handy
{
    /// <summary>
    /// The message tab of the chat screen: the joined channels, newest first (ChatListViewModel).
    /// </summary>
    public partial class ChatListView : ContentViewBase
    {
        public ChatListView()
        {
            InitializeComponent();

            // A tap opens the channel even when it is the selected one already.
            listView.ItemTapped += ListView_ItemTapped;
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (BindingContext is ChatListViewModel vm && vm.SelectedCommand != null && vm.SelectedCommand.CanExecute(e.Item))
            {
                vm.SelectedCommand.Execute(e.Item);
            }
        }
    }
}
