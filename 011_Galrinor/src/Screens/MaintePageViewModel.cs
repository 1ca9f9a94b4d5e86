/*
 * Builds the maintenance menu, whose entries depend on admin function restrictions, on-premise or
 * online mode and handheld layout. It keeps one highlighted entry and runs entries by tap or
 * hardware key. Every entry's command first makes it the selected menu and then invokes its
 * action. Each action dispatches onto the UI thread and then either pushes a modal page or asks
 * for confirmation before running a license or talk-log operation, which reports failures by toast
 * and event log. The constructor subscribes to "GalrinorNoChanged" and Dispose removes that
 * subscription.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Plugin.Connectivity;
using Plugin.Chat;
using Plugin.XamarinUtil.Logging;
using Plugin.Galrinor;

using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using static Galrinor.Shared.Data.Local.Settings;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Views;

namespace Galrinor.Screens
{
    public class MaintePageViewModel : ViewModelBase, IDisposable, IKeyEventHandler
    {
        /// <summary>
        /// One menu row: title and comment text, an optional Option string shown beside them, and a
        /// background colour that the owning view model sets to show the highlight.
        /// </summary>
        public class MainteMenu : ViewModelBase
        {
            private Color _backgroundColor = Colors.Transparent;
            private string _option = string.Empty;
            private MaintePageViewModel _maintePageViewModel;

            public MainteMenu(MaintePageViewModel maintePageViewModel, string title, string comment, Action action)
            {
                Title = title;
                Comment = comment;
                MenuAction = action;

                _maintePageViewModel = maintePageViewModel;
                // The string parameter is ignored. Selecting first moves the highlight onto this
                // row before its action runs, so a tap and a Center key press leave the same
                // selection.
                MenuCommand = new Command<string>((string key) =>
                {
                    _maintePageViewModel.SelectedMenu = this;
                    MenuAction.Invoke();
                });
            }
            public string Title { get; set; }
            public string Comment { get; set; }
            /// <summary>
            /// Raises change notification so a bound label refreshes when the value is replaced
            /// later, as the number-change message handler does.
            /// </summary>
            public string Option
            {
                get { return _option; }
                set
                {
                    _option = value;
                    OnPropertyChanged("Option");
                }
            }
            public ICommand MenuCommand { get; set; }
            public Color BackgroundColor
            {
                get { return _backgroundColor; }
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }

            /// <summary>
            /// Private, so the action can only be reached through MenuCommand, which always updates
            /// the selection first.
            /// </summary>
            private Action MenuAction { get; set; }
            public void ClearBackgroundColor()
            {
                BackgroundColor = Colors.Transparent;
            }
        }

        private MainteMenu _selectedItem;
        /// <summary>
        /// Kept so the "GalrinorNoChanged" handler can rewrite this row's Option; it is assigned
        /// only when the CodeChange restriction adds the row.
        /// </summary>
        private MainteMenu _galrinorNoMenu;

        string _password = string.Empty;

        public MaintePageViewModel()
        {
            // The message payload is not used: the handler reads the current MyCd again and shows
            // it as the row's option text.
            MessagingCenter.Subscribe<string>(this, "GalrinorNoChanged", sender =>
            {
                _galrinorNoMenu.Option = Global.UserAgent.MyCd.ToString();
            });
            BuildMainteMenus();
            // Delegates to the row's own command so list taps follow the same select-then-run
            // path; the can-execute delegate always returns true.
            MenuCommand = new Command<MainteMenu>((MainteMenu p) =>
            {
                p.MenuCommand.Execute(null);
            },
            key => true);
        }
        /// <summary>
        /// Without this call MessagingCenter keeps this instance subscribed and goes on updating
        /// its menu row.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<string>(this, "GalrinorNoChanged");
        }
        public string NavigationBarTitle
        {
            get { return AppResources.Phone_MeintePage_Title; }
        }
        public ICommand ValidatePasswordCommand
        {
            get;
            protected set;
        }

        public ICommand MenuCommand { get; protected set; }

        public ObservableCollection<MainteMenu> Menus { get; private set; }

        /// <summary>
        /// Setting the same item returns early with no notification. The new item is highlighted
        /// from the "SelectedColor_HeighLight" application resource, and the previous one goes back
        /// to transparent. Setting null only clears the old highlight.
        /// </summary>
        public MainteMenu SelectedMenu
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                {
                    return;
                }
                if (value != null)
                {
                    value.BackgroundColor = (Color)Application.Current.Resources["SelectedColor_HeighLight"];
                }

                if (_selectedItem != null)
                {
                    _selectedItem.BackgroundColor = Colors.Transparent;
                }

                _selectedItem = value;
                OnPropertyChanged("SelectedMenu");
            }
        }

        /// <summary>
        /// Returns true for the navigation and Center keys even when the selection cannot move, so
        /// those keys are consumed; any other key returns false. The array snapshot is used only to
        /// find the current index, which matches Menus because both keep the same order.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            int selectedIndex = 0;
            MainteMenu[] menu = Menus.ToArray();

            switch (keyEvent)
            {
                case "DownKeyDown":
                case "RightKeyDown":
                    selectedIndex = Array.IndexOf(menu, SelectedMenu);
                    // Example with three rows: index 2 plus 1 is 3, which is not below Length 3,
                    // so the last row stays selected. With no selection IndexOf gives -1 and Down
                    // selects row 0.
                    if (menu.Length > selectedIndex + 1)
                    {
                        SelectedMenu = Menus[selectedIndex + 1];
                    }

                    return true;
                case "UpKeyDown":
                case "LeftKeyDown":
                    selectedIndex = Array.IndexOf(menu, SelectedMenu);
                    // Moves only when the current index is at least 1, so the first row stays
                    // selected, and with no selection (-1) nothing changes.
                    if (menu.Length > selectedIndex - 1 && selectedIndex - 1 >= 0)
                    {
                        SelectedMenu = Menus[selectedIndex - 1];
                    }

                    return true;
                case "CenterKeyDown":
                    // Center with no selection is still reported as handled.
                    if (SelectedMenu != null)
                    {
                        SelectedMenu.MenuCommand.Execute(null);
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The order of the checks below sets both display order and key navigation order. Example:
        /// online, handheld layout, device owner, every restriction allowing: number change, auth
        /// code, application mode, deactivate, refresh, clear talk log.
        /// </summary>
        void BuildMainteMenus()
        {
            List<MainteMenu> menus = new List<MainteMenu>();

            if (Settings.AdminSettings.FunctionRestrictions.CodeChange)
            {
                _galrinorNoMenu = new MainteMenu(this, AppResources.NoSettingPage_Title, AppResources.Phone_NoSettingPage_Comment, SelectGalrinorNoChange);
                _galrinorNoMenu.Option = Global.UserAgent.MyCd.ToString();
                menus.Add(_galrinorNoMenu);
            }

            // Server settings appear only on-premise, and the auth code row below only online, so
            // at most one of the two is ever listed.
            if (AppConfiguration.IsOnpremise)
            {
                menus.Add(new MainteMenu(this, AppResources.ServerSettingPage_Btn, AppResources.ServerSettingPage_Btn, SelectServerSetting));
            }

            if (!AppConfiguration.IsOnpremise && Settings.AdminSettings.FunctionRestrictions.AuthCodeGenerate)
            {
                //オンライン版のみ、認証コード生成が可能
                menus.Add(new MainteMenu(this, AppResources.AuthCodeGenerationPage_Title, AppResources.AuthCodeGenerationPage_Title, SelectAuthCode));
            }
            if (this.IsHandyLayout)
            {// 初期登録のアプリケーション選択ではAppコードからdeviceOwnerはtrueに戻したが、
             // 後にデバイスマスターとの整合性の為 ハンディ版のみ設定メニューを表示させる

                if (Settings.DeviceOwner && Settings.AdminSettings.FunctionRestrictions.ChangeAppMode)
                {
                    //オーナー端末のみライセンス管理可能
                    menus.Add(new MainteMenu(this, AppResources.ApplicationModeSettingPage_Title, AppResources.ApplicationModeSettingPage_Title, SelectApplicationModeSetting));
                }
            }
            if (Settings.AdminSettings.FunctionRestrictions.Deauthorize)
            {
                menus.Add(new MainteMenu(this, AppResources.Phone_LicenseDeactiveatePage_Title, AppResources.Phone_LicenseDeactiveatePage_Comment, SelectLicenseDeactiveate));
                // License refresh is offered only in handheld layout and only when Deauthorize is
                // allowed.
                if (this.IsHandyLayout)
                {
                    menus.Add(new MainteMenu(this, AppResources.Phone_LicenseRefreshPage_Title, AppResources.Phone_LicenseRefreshPage_Comment, SelectLicenseRefresh));
                }
            }

            if (ViewSettings.IsHandyViewLayout)
            {
                menus.Add(new MainteMenu(this, AppResources.MainteClearTalkLogPage_Title, AppResources.MainteClearTalkLogPage_Comment, SelectClearTalkLog));
            }

            // The property setter is private and raises nothing, so the change is announced by
            // hand for the bound list.
            Menus = new ObservableCollection<MainteMenu>(menus);
            OnPropertyChanged("Menus");

            // Starting on the first row gives key navigation a position. An empty list leaves the
            // selection null.
            if (Menus.Count > 0)
            {
                SelectedMenu = Menus.First();
            }
        }
        /// <summary>
        /// Pushes a modal OK/Cancel dialog that holds the number setting view. A failed push is
        /// logged and not rethrown.
        /// </summary>
        private void SelectGalrinorNoChange()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                var view = new GalrinorNoSettingContentView();
                // Regist on the content view's model runs as the OK action. Through the
                // "GalrinorNoChanged" message, this is what refreshes the option text shown on this
                // menu.
                var galrinorNoPage = new OkCancelDialogPage(AppResources.NoSettingPage_Title, string.Empty, view, null, null, () => view.ViewModel.Regist(), false, false);
                // Runs inside the dispatched lambda, so an exception here cannot reach the menu
                // command's caller and is only logged.
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(galrinorNoPage, true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "MaintePageViewModel.SelectGalrinorNoChange() SafePushModalAsync Failed.", ex);
                }
            });
        }

        /// <summary>
        /// Asks for confirmation first. Only a result of PressedButton.Save goes on to
        /// deactivation; any other answer does nothing. Exceptions from the dialog are logged.
        /// </summary>
        private void SelectLicenseDeactiveate()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {

                    var duResult = await DependencyService.Get<IEntryAlertService>().ShowOKCancelDialog2(AppResources.Popup_Msg_License_Deactivate, AppResources.Btn_Yes, AppResources.Btn_No);

                    if (duResult.PressedButtonType == PressedButton.Save)
                    {
                        LicenseDeactiveate();
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "ライセンス解除処理で予期しないエラーが発生しました。", ex);
                }
            });
        }

        private void SelectLicenseRefresh()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    // "||" in the resource text is turned into a line break before display.
                    var duResult = await DependencyService.Get<IEntryAlertService>().ShowOKCancelDialog2(AppResources.Popup_Msg_License_Reactivate.Replace("||","\r\n"), AppResources.Btn_Yes, AppResources.Btn_No);
                    if (duResult.PressedButtonType == PressedButton.Save)
                    {
                        LicenseRefresh();
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "ライセンス初期化処理で予期しないエラーが発生しました。", ex);
                }
            });
        }

        /// <summary>
        /// Opens the server settings page modally; failures are logged only.
        /// </summary>
        private void SelectServerSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(new ServerSettingPage(), true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "MaintePageViewModel.SelectServerSetting() SafePushModalAsync Failed.", ex);
                }
            });
        }
        /// <summary>
        /// Opens the auth code generation page modally; failures are logged only.
        /// </summary>
        private void SelectAuthCode()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                await Application.Current.MainPage.Navigation.SafePushModalAsync(new AuthCodeGenerationPage(), true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "MaintePageViewModel.SelectAuthCode() SafePushModalAsync Failed.", ex);
                }
            });
        }
        /// <summary>
        /// Same dialog pattern as the number change: OK runs Regist on the page's view model.
        /// </summary>
        private void SelectApplicationModeSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                var view = new ApplicationModeSettingPage();
                var appModePage = new OkCancelDialogPage(AppResources.ApplicationModeSettingPage_Title, string.Empty, view, null, null, () => view.ViewModel.Regist(), false, false);
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(appModePage, true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "MaintePageViewModel.SelectApplicationModeSetting() SafePushModalAsync Failed.", ex);
                }
            });
        }

        /// <summary>
        /// Confirmation follows the same Save-only rule as license deactivation, with "||" turned
        /// into line breaks in the message.
        /// </summary>
        private void SelectClearTalkLog()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {

                    var duResult = await DependencyService.Get<IEntryAlertService>().ShowOKCancelDialog2(AppResources.Popup_Msg_Clear_Talk_Log.Replace("||", "\r\n"), AppResources.Btn_Yes, AppResources.Btn_No);

                    if (duResult.PressedButtonType == PressedButton.Save)
                    {
                        ClearTalkLog();
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "通話履歴削除処理で予期しないエラーが発生しました。", ex);
                }
            });
        }

        /// <summary>
        /// Runs synchronously from the dispatched dialog continuation. A non-empty ErrorCode in the
        /// result shows its ErrorMessage as a toast, and success shows nothing. The second
        /// ShowToast argument is true only for the phone layout.
        /// </summary>
        private void LicenseDeactiveate()
        {
            try
            {
                var result = Global.LicenseManager.Deactiveate();
                if (!string.IsNullOrEmpty(result.ErrorCode))
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(result.ErrorMessage, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                }
            }
            catch (Exception ex)
            {
                // Picks the toast from connectivity. If the plugin is supported and reports no
                // connection, the user sees the network error; in every other case the generic
                // deactivation error is shown. The exception is logged afterwards either way.
                if (CrossConnectivity.IsSupported)
                {
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Network_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                    else
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.LicenseDeactiveatePage_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                }
                else
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.LicenseDeactiveatePage_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                }
                EventLogger.LogError("iMESH", "ライセンス解除時にエラーが発生しました。", ex);
            }
        }

        /// <summary>
        /// A null result counts as failure and shows the deactivation error text. Otherwise it
        /// follows the same ErrorCode rule and the same connectivity-based exception handling as
        /// LicenseDeactiveate.
        /// </summary>
        private void LicenseRefresh()
        {
            try
            {
                var result = Global.LicenseManager.Reactivation();
                if (result is null)
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.LicenseDeactiveatePage_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                }
                else if (!string.IsNullOrEmpty(result.ErrorCode))
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(result.ErrorMessage, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                }
            }
            catch (Exception ex)
            {
                if (CrossConnectivity.IsSupported)
                {
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Network_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                    else
                    {
                        DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.LicenseDeactiveatePage_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    }
                }
                else
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.LicenseDeactiveatePage_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                }

                EventLogger.LogError("iMESH", "ライセンス再認証時にエラーが発生しました。", ex);
            }
        }


        /// <summary>
        /// Success gives no feedback; any exception shows the clear-log error toast and is logged.
        /// </summary>
        private void ClearTalkLog()
        {
            try
            {
                Global.UserAgent.ClearTalkLog();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.ClearTalkLogPage_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                EventLogger.LogError("iMESH", "通話履歴削除時にエラーが発生しました。", ex);
            }
        }
    }
}
