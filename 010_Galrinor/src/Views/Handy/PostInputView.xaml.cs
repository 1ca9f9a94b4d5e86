/*
 * Code-behind that sets the message box placeholder from app resources and copies the box's focus
 * state into FocusIsInputField on the bound PostInputViewModel.
 */
using Galrinor.Shared;

namespace Galrinor.Views.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PostInputView : ContentViewBase
    {
        public PostInputView()
        {
            InitializeComponent();

            message.Placeholder = Galrinor.Shared.Resx.AppResources.Label_PostMessage;

            message.Focused += Message_Focused;
            message.Unfocused += Message_Unfocused;
        }

        private void Message_Focused(object sender, FocusEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.FocusIsInputField = true;
            }
        }

        private void Message_Unfocused(object sender, FocusEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.FocusIsInputField = false;
            }
        }

        /// <summary>
        /// Read from BindingContext on each access, so it is null until a PostInputViewModel is
        /// bound, and focus changes before then are ignored.
        /// </summary>
        private PostInputViewModel? ViewModel => BindingContext as PostInputViewModel;
    }
}
