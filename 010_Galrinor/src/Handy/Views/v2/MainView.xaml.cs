using System.ComponentModel;
using Galrinor.Shared;

namespace Galrinor.Handy.Views.v2
{
    /// <summary>
    /// The v2 main view of the handset: the current dial or chat content of MainViewModel, its
    /// function buttons, status icons and popups (menu, contact list, MLoca states, chat users).
    /// Its view model is the start page's binding context, so the handset's keys go to it.
    /// </summary>
    public partial class MainView : ContentViewBase, IFocusController
    {
        public MainView()
        {
            InitializeComponent();
            BindingContext = new MainViewModel();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ShowCurrentContent();
        }

        internal MainViewModel ViewModel => BindingContext as MainViewModel;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainViewModel.CurrentContent))
            {
                Dispatcher.Dispatch(ShowCurrentContent);
            }
        }

        // The dial input shows for a dial content, the chat user list for the chat content.
        private void ShowCurrentContent()
        {
            var isChat = ViewModel?.SelectedContentTypeIndex == 1;
            dialInput.IsVisible = !isChat;
            chatList.IsVisible = isChat;
        }

        public View[] GetFocasables()
        {
            return new View[] { this };
        }
    }
}
