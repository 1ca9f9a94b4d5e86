/*
 * Shows a workspace's joined channels and reports taps on them. The view model looks up the
 * workspace by id once. It builds Items lazily from the team's joined channels on first read,
 * copying each channel's Id and DisplayName. On ItemTapped, the view reads the id from the view
 * model's Selected item and raises ChannelTapped with it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace Galrinor.Views.Handy
{
    public partial class ChannelListView : Shared.ContentViewBase
    {
        public event EventHandler<ChannelTappedEventArgs> ChannelTapped;

        public ChannelListView()
        {
            InitializeComponent();
            listView.ItemTapped += OnItemTapped;
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The id comes from Selected, not e.Item, so BindingContext must be a
            // ChannelListViewModel whose Selected already holds the tapped item; a null Selected
            // or another context type throws.
            var ch = ((ChannelListViewModel)BindingContext).Selected.Id;
            var args = new ChannelTappedEventArgs { ChannelId = ch };
            ChannelTapped?.Invoke(this, args);
        }
    }

    public class ChannelListViewModel : Shared.ViewModelBase, IDisposable
    {
        public ChannelListViewModel(string workspaceId)
        {
            Workspace = Plugin.Chat.CrossChat.Current.GetWorkspace(workspaceId);
            _items = new Lazy<List<ChatListItemViewModel>>(LoadItems);
        }


        public void Dispose()
        {
        }

        public Plugin.Chat.IWorkspace Workspace { get; private set; }

        private Lazy<List<ChatListItemViewModel>> _items = null;
        public List<ChatListItemViewModel> Items
        {
            get
            {
                try { return _items.Value; }
                catch (Exception)
                {
                    // A Lazy keeps a thrown exception and rethrows it on every later read, so a
                    // fresh Lazy lets the next read of Items retry LoadItems.
                    _items = new Lazy<List<ChatListItemViewModel>>(LoadItems); //Invalidate the cache
                    throw;
                }
            }
        }

        public ChatListItemViewModel Selected { get; set; }

        private List<ChatListItemViewModel> LoadItems()
        {
            var list = Workspace.Team.JoinedChannels;
            var datas = new List<ChatListItemViewModel>();
            foreach (var item in list)
            {
                datas.Add(new ChatListItemViewModel() { Id = item.Id, DisplayName = item.DisplayName });
            }
            return datas;
        }

        public class ChatListItemViewModel : Shared.ViewModelBase
        {
            public string Id { get; set; }
            public string DisplayName { get; set; }
        }
    }

    public class ChannelSelectedEventArgs : EventArgs
    {
        public string ChannelId { get; set; }
    }

    public class ChannelTappedEventArgs : EventArgs
    {
        public string ChannelId { get; set; }
    }
}
