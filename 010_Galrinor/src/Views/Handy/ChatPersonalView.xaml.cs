/*
 * Code-behind for the personal message list: it hands the view model's list model to the list view
 * and turns a tapped row into a chat-open request. A tap first records the row as the focused
 * item, then runs ShowChatCommand only if that command currently allows it.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;

using Galrinor.Handy.Views.SharedParts;

namespace Galrinor.Views.Handy
{
    /// <summary>
    /// パーソナルメッセージのリストビューのためのビューデリゲート。
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPersonalView : ContentViewBase
    {
        /// <summary>
        /// インスタンスを初期化する。
        /// </summary>
        public ChatPersonalView()
        {
            InitializeComponent();

            this.listView.ItemTapped += this.ListView_ItemTapped;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The binding context must be a ChatPersonalViewModel, because the direct cast fails
            // for any other object.
            this.listView.BindingContext = ((ChatPersonalViewModel)this.BindingContext).ListModel;
        }

        private void ListView_ItemTapped(object? sender, Microsoft.Maui.Controls.ItemTappedEventArgs e)
        {
            if (this.BindingContext is ChatPersonalViewModel viewModel)
            {
                // The focused item is set even when the command then declines to run, such as
                // while a previous open is still processing.
                viewModel.ListModel.FocusedListItem = (ChatPersonalListModel.ListItem)e.Item;
                if (viewModel.ShowChatCommand.CanExecute(e.Item))
                {
                    viewModel.ShowChatCommand.Execute(e.Item);
                }
            }
        }
    }
}
