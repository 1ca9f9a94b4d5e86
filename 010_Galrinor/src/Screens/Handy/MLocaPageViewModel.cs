/*
 * Turns device key presses and number-key presses into actions on an MLocaBizStateModel, and
 * exposes a back command that closes the current modal page. The constructor creates the state
 * model before building the commands, so every handler works on the model set there. The up and
 * down keys move the selection, the center key runs the model's upload command on the selected
 * item's value, and a number key selects an item by its position.
 */
using System;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Resx;
using Galrinor.Handy.Views.SharedParts;
using Galrinor.Shared;
using Galrinor.Shared.ViewHelpers;
using System.Windows.Input;

namespace Galrinor.Screens.Handy
{
    public class MLocaPageViewModel : ViewModelBase, IKeyEventHandler, IDisposable, INumKeyEventHandler
    {
        public MLocaPageViewModel()
        {
            MLocaBizStateModel = new MLocaBizStateModel();

            SetupCommands();
        }
        ~MLocaPageViewModel()
        {
            Dispose();
        }
        public void Dispose()
        {
        }
        internal MLocaBizStateModel MLocaBizStateModel { get; private set; }
        #region IKeyEventHandler Imprements

        /// <summary>
        /// Returns true only for the three key names handled below; any other string returns false,
        /// so the caller can pass that key on.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            bool result = false;

            switch (keyEvent)
            {
                case "DownKeyDown":
                    MLocaBizStateModel.MoveNext();
                    result = true;
                    break;
                case "UpKeyDown":
                    MLocaBizStateModel.MovePrev();
                    result = true;
                    break;
                case "CenterKeyDown":
                    var selectedListItem = MLocaBizStateModel.SelectedListItem;

                    if (selectedListItem is not null)
                    {
                        // Upload runs only when an item is selected and the command's CanExecute
                        // accepts that item's Value.
                        if (MLocaBizStateModel.UploadCommand.CanExecute(selectedListItem.Value))
                        {
                            MLocaBizStateModel.UploadCommand.Execute(selectedListItem.Value);
                        }
                    }
                    // The center key counts as handled even when nothing was selected or the
                    // upload was refused.
                    result = true;
                    break;
            }

            return result;
        }

        #endregion IKeyEventHandler Imprements

        #region INumKeyEventHandler Imprements

        /// <summary>
        /// 番号指定遷移
        /// </summary>
        /// <param name="numKeyEvent"></param>
        /// <returns></returns>
        public bool OnNumKeyEvent(NumKeyEventArgs numKeyEvent)
        {
            bool result = false;

            // Key 0 stands for the tenth entry, so 0 becomes 10 while 3 stays 3; this method
            // always reports the event as handled.
            var num = numKeyEvent.Num == 0 ? 10 : numKeyEvent.Num;

            MLocaBizStateModel.SelectItemByIndex(num);
            result = true;

            return result;
        }


        #endregion INumKeyEventHandler Imprements

        public string NavigationBarTitle => AppResources.MLocaPage_Title;
        public ICommand BackCommand { get; protected set; }
        private void SetupCommands()
        {
            BackCommand = new Command<string>((key) =>
            {
                // The pop is queued on the application dispatcher and awaited there, and any
                // exception it throws is logged instead of escaping the command.
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePopModalAsync(false);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", $"MLocaPageViewModel.BackCommand SafePushModalAsync Failed.", ex, false);
                    }
                });
            });
        }
        
    }
}
