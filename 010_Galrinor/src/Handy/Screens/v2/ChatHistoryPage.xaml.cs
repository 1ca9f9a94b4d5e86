using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Views.Handy;

namespace Galrinor.Handy.Screens.v2
{
    /// <summary>
    /// The chat history of the v2 screens: the joined channels; a chosen one opens its chat room.
    /// The list's view model takes the handset's keys.
    /// </summary>
    public partial class ChatHistoryPage : ContentPageBase, IFocusController
    {
        public ChatHistoryPage()
        {
            InitializeComponent();
            var vm = new ChatListViewModel(Global.ChatWorkspace.Id);
            vm.ChannelTapped += (sender, e) =>
            {
                var channel = vm.Selected == null ? null : Global.ChatWorkspace.Team.GetChannel(vm.Selected.Id);
                if (channel != null)
                {
                    ScreenTranslation.ShowChatRoom(channel, false);
                }
            };
            BindingContext = vm;
        }

        public View[] GetFocasables()
        {
            return new View[] { chatList };
        }
    }
}
