/*
 * Shows the incoming-call screen and binds it to a view model whose AcceptCommand answers the call
 * through Global.UserAgent.
 */
using System.Windows.Input;
using Plugin.Chat;


using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Microsoft.Maui;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;

namespace Galrinor.Screens.Handy
{
    public partial class IncomingPage : ContentPageBase
    {
        public IncomingPage()
        {
            InitializeComponent();

            BindingContext = new IncomingPageViewModel();
        }
    }

    public class IncomingPageViewModel : ViewModelBase
    {
        public IncomingPageViewModel()
        {
            SetupCommands();
        }

        // AcceptCommand
        public ICommand AcceptCommand { get; protected set; }

        #region Initializer helpers

        private void SetupCommands()
        {
            AcceptCommand = new Command<string>(
                key =>
                {
                    // The command parameter key is ignored; every invocation accepts the incoming
                    // call.
                    Global.UserAgent.AcceptIncomingCall();
                });
        }
        #endregion Initializer helpers
    }
}
