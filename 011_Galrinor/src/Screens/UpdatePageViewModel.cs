/*
 * Drives an update menu: the constructor builds a list of SettingMenu entries, each holding a
 * title, a comment and an action, and selects the first one. Selection is shared state in
 * SelectedMenu, which recolours the old and new entries, and both taps (through MenuCommand) and
 * hardware keys (through OnKeyEvent) change it and run the chosen entry's action. The application
 * and firmware entries hand a call to the application service through the UI dispatcher. The
 * settings entry reloads user, group and chat data and checks for updates on a background thread
 * behind a progress HUD.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.AppCenter.Crashes;

using Galrinor.Shared;
using static Galrinor.Shared.Global;
using Galrinor.Shared.MultiProfileSim;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Screens
{
    public class UpdatePageViewModel : ViewModelBase, IKeyEventHandler
    {
        private SettingMenu _selectedItem;

        public UpdatePageViewModel()
        {
            BuildSettingMenus();
            // On a tap the list passes the tapped entry, whose own command both selects it and
            // runs its action; the can-execute always returns true, so every entry stays enabled.
            MenuCommand = new Command<SettingMenu>(
                p => { p.MenuCommand.Execute(null); },
                key => true);
        }

        public void Dispose()
        {
        }

        public string NavigationBarTitle
        {
            get
            {
                return AppResources.UpdatePage_Title;
            }
        }

        public ICommand MenuCommand { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<SettingMenu> Menus { get; private set; }

        public SettingMenu SelectedMenu
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Setting the same entry again does nothing, so no property change is raised and
                // the colours stay as they are.
                if (_selectedItem != value)
                {
                    var old = _selectedItem;
                    _selectedItem = value;
                    if (_selectedItem != null)
                    {
                        // The new entry takes the SelectedColor_HeighLight application resource
                        // and the previous one goes back to transparent, so the highlight moves
                        // from the old entry to the new one.
                        _selectedItem.BackgroundColor = (Color)Application.Current.Resources["SelectedColor_HeighLight"];
                    }
                    if (old != null)
                    {
                        old.BackgroundColor = Colors.Transparent;
                    }
                    OnPropertyChanged("SelectedMenu");
                }
            }
        }
        /// <summary>
        /// Handles the four arrow keys and the center key, returning true for them even when the
        /// selection cannot move, and false for any other key so the caller can handle it.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            int index = 0;
            SettingMenu[] menus = Menus.ToArray();
            switch (keyEvent)
            {
                case "DownKeyDown":
                case "RightKeyDown":
                    // 下キー押下か右キー押下
                    index = Array.IndexOf(menus, SelectedMenu);
                    // IndexOf gives -1 when nothing is selected, so Down then selects the first
                    // entry; with three entries and the third selected, 3 > 3 fails and the
                    // selection stays at the end.
                    if (menus.Length > index + 1)
                    {
                        SelectedMenu = Menus[index + 1];
                    }
                    return true;

                case "UpKeyDown":
                case "LeftKeyDown":
                    // 上キー押下か左キー押下
                    index = Array.IndexOf(menus, SelectedMenu);
                    // Movement stops at the first entry: with index 0 the check index - 1 >= 0
                    // fails, and with nothing selected (index -1) Up also does nothing.
                    if (menus.Length > index - 1 && index - 1 >= 0)
                    {
                        SelectedMenu = Menus[index - 1];
                    }
                    return true;

                case "CenterKeyDown":
                    // 中央キー押下
                    if (SelectedMenu != null)
                    {
                        // Runs the entry's command, which reselects the same entry (no change) and
                        // then runs its action.
                        SelectedMenu.MenuCommand.Execute(null);
                    }
                    return true;
            }
            return false;
        }

        #region Private method

        private void BuildSettingMenus()
        {
            var menus = new System.Collections.Generic.List<SettingMenu>();
            // When the multi-profile SIM sub-profile is enabled, only the settings reload entry is
            // built; otherwise the order is application update, settings reload, firmware update.
            if (!DependencyService.Get<ISimManager>().IsMultiProfileSimSubProfileEnable)
            {
                menus.Add(new SettingMenu(this,
                    AppResources.UpdateApplicationMenu_Title,
                    AppResources.UpdateApplicationMenu_Comment,
                    SelectApplicationUpdate));
            }
            menus.Add(new SettingMenu(this,
                AppResources.UpdateAppSettingMenu_Title,
                AppResources.UpdateAppSettingMenu_Comment,
                SelectCheckForUpdates));
            if (!DependencyService.Get<ISimManager>().IsMultiProfileSimSubProfileEnable)
            {
                menus.Add(new SettingMenu(this,
                    AppResources.UpdateFirmwareMenu_Title,
                    AppResources.UpdateFirmwareMenu_Comment,
                    SelectFirmwareUpdate));
            }
            // The first build creates the collection, raises the change so bindings see it, and
            // selects the first entry; the settings entry is always added, so First() has an
            // element.
            if (Menus == null)
            {
                Menus = new System.Collections.ObjectModel.ObservableCollection<SettingMenu>(menus);
                OnPropertyChanged("Menus");
                SelectedMenu = Menus.First();

            }
            else
            {
                //比較
                var compare = new SettingMenuComparer();
                // Entries are compared by title only, in both directions, so the visible list is
                // rebuilt only when a title was added or removed, not when the order or other
                // fields differ.
                if (Menus.Except(menus, compare).Count() > 0 ||
                    menus.Except(Menus, compare).Count() > 0)
                {
                    //同じでない為、更新。
                    Menus.Clear();
                    foreach (var menu in menus)
                    {
                        Menus.Add(menu);
                    }
                }
            }
        }

        private void SelectApplicationUpdate()
        {
            // Both update actions hand the service call to the application dispatcher rather than
            // running it inline.
            Application.Current.Dispatcher.Dispatch(() =>
            {
                var appService = DependencyService.Get<IApplicationService>();
                appService.ExecuteAppManualUpdate();
            });
        }

        private void SelectFirmwareUpdate()
        {
            Application.Current.Dispatcher.Dispatch(() =>
            {
                var appService = DependencyService.Get<IApplicationService>();
                appService.ExecuteFirmwareUpdate();
            });
        }

        /// <summary>
        /// Being async void, the caller does not wait for the reload, and the awaited Task.Run
        /// keeps the loading off the thread that ran the menu action.
        /// </summary>
        private async void SelectCheckForUpdates()
        {
            // The whole reload runs inside the background delegate, so the progress HUD shows and
            // is dismissed around all the calls.
            await Task.Run(() =>
            {
                // The HUD is shown and later dismissed through the dispatcher, so both calls run
                // on the UI thread while the loading stays on the background thread.
                Application.Current.Dispatcher.Dispatch(() => DependencyService.Get<IHUDProvider>().ShowProgress());
                try
                {
                    try
                    {
                        // Each group of refreshes has its own catch that only logs, without
                        // sending to App Center, so a failure in the user, agent or group loading
                        // still lets the chat sync and the update check run.
                        try
                        {
                            //最新のユーザー勤務情報を取得する
                            UserAgent.GetMyName(refresh: true);

                            //その他のユーザー勤務情報を取得する
                            UserAgent.OtherAgents(refresh: true);

                            //グループ取得
                            UserAgent.GetAllGroups(refresh: true);

                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogError(
                                "iMESH",
                                "音声の定期データロード処理中のエラー。",
                                ex,
                                sendAppCenter: false);
                        }

                        try
                        {
                            //チャットの同期
                            ChatUtils.SyncSubscribeChannels(false);
                        }
                        catch (Exception ex)
                        {
                            EventLogger.LogError(
                                "iMESH",
                                "チャットのチャンネルと同期中に予期しないエラーが発生しました。",
                                ex,
                                sendAppCenter: false);
                        }
                        //アプリケーション更新情報
                        AppSettingUtility.CheckForUpdate(showToast: true);
                    }
                    catch
                    {
                        // This is reached only when the update check throws, since the earlier
                        // steps catch their own errors; the user then sees the timeout toast.
                        Application.Current.Dispatcher.Dispatch(() =>
                            DependencyService.Get<IEntryAlertService>()
                                .ShowToast(
                                    AppResources.Msg_Wait_Timeout,
                                    ViewSettings.Layout == GalrinorViewLayouts.Phone));
                    }
                }
                finally
                {
                    // The dismiss sits in finally, so the HUD closes whether or not any step
                    // threw.
                    Application.Current.Dispatcher.Dispatch(() => DependencyService.Get<IHUDProvider>().Dismiss());
                }
            });
        }

        #endregion

        /// <summary>
        /// One row of the menu; it keeps its owner view model so that running its command can move
        /// the owner's selection onto it.
        /// </summary>
        public class SettingMenu : ViewModelBase
        {
            private UpdatePageViewModel _UpdatePageViewModel;

            public SettingMenu(UpdatePageViewModel UpdatePageViewModel, string title, string comment, Action action)
            {
                Title = title;
                Comment = comment;
                MenuAction = action;
                _UpdatePageViewModel = UpdatePageViewModel;
                // Selection is set before the action runs, so the tapped row is highlighted before
                // its action starts.
                this.MenuCommand = new Command<string>(key =>
                {
                    _UpdatePageViewModel.SelectedMenu = this;
                    this.MenuAction();
                });
            }

            public string Title { get; set; }
            public string Comment { get; set; }

            private string _option = string.Empty;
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

            private Color _backgroundColor = Colors.Transparent;
            public Color BackgroundColor
            {
                get { return _backgroundColor; }
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }

            public void ClearBackgroundColor()
            {
                BackgroundColor = Colors.Transparent;
            }

            private Action MenuAction { get; set; }
        }

        /// <summary>
        /// Two entries count as equal when their titles match; a null Title would throw in
        /// GetHashCode, so every entry needs a title.
        /// </summary>
        private class SettingMenuComparer : System.Collections.Generic.IEqualityComparer<SettingMenu>
        {
            public bool Equals(SettingMenu objA, SettingMenu objB)
            {
                return objA.Title == objB.Title;
            }

            public int GetHashCode(SettingMenu obj)
            {
                return obj.Title.GetHashCode();
            }
        }
    }
}
