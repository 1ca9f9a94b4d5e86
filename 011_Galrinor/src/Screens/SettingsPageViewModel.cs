/*
 * Builds and runs the settings menu screen: a list of entries, plus keyboard navigation over that
 * list. Which entries appear depends on the layout, the admin function restrictions, device
 * capabilities and developer mode. Each entry wraps an action that opens a modal settings page or
 * dialog on the UI dispatcher, and some actions first fetch data on a background task behind a
 * progress HUD. A shared _pageShowBlocking flag is set when an entry is invoked and cleared by the
 * action once its page is pushed or it gives up, so repeated taps cannot open several pages. Three
 * messaging-center subscriptions refresh entry labels when the main group, channel or display name
 * changes, and Dispose must be called to remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using Plugin.MLoca;
using Plugin.Chat;
using Plugin.Chat.Models;

using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Resx;

using Galrinor.Views;
using Plugin.XamarinUtil;
using System.Collections.ObjectModel;
using Microsoft.Maui.Storage;

namespace Galrinor.Screens
{
    /// <summary>
    /// Implements IKeyEventHandler so hardware direction keys move the highlight and the center key
    /// triggers an entry. Touch input reaches the same entry commands through MenuCommand.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase, IKeyEventHandler
    {
        /// <summary>
        /// Passed to the password text dialog opened from the maintenance entry; what the dialog
        /// does with it is up to IEntryAlertService.
        /// </summary>
        public const int PASS_DIGIT = 8;

        /// <summary>
        /// SettingMenu's command sets this to true before an action runs, and the action itself
        /// resets it. While it is true, further menu invocations return at once. Any new action
        /// must reset it on every path, failures included, or the whole menu stops responding.
        /// </summary>
        private bool _pageShowBlocking = false;

        #region Constructors

        /// <summary>
        /// Subscriptions are registered first, then the list is built, which also selects the first
        /// entry. The handlers look entries up by localized title, so they only update an entry
        /// that is currently in Menus.
        /// </summary>
        public SettingsPageViewModel()
        {
            Microsoft.Maui.Controls.MessagingCenter.Subscribe<string>(this, "MainGroupChanged", (sender) =>
            {
                // Looks the entry up by title rather than through _mainGroupMenu, so it updates
                // the instance actually in the list. When group settings are restricted the entry
                // is absent and nothing happens.
                var mainGroupMenu = Menus.FirstOrDefault(p => p.Title == AppResources.Phone_MainGroupSettingPage_Title);
                if (mainGroupMenu != null) mainGroupMenu.Option = DisplayMyMainGroup;
            });
            Microsoft.Maui.Controls.MessagingCenter.Subscribe<string>(this, "ChannelSettingChanged", (sender) =>
            {
                // DisplayMyChannel is computed on each read, so raising the change is enough for
                // bindings to pick up the latest channel number.
                OnPropertyChanged(nameof(DisplayMyChannel));
            });
            Microsoft.Maui.Controls.MessagingCenter.Subscribe<string>(this, "DisplayNameChanged", (sender) =>
            {
                try
                {
                    // Any exception from this call is swallowed, so the label update below still
                    // runs with whatever CommonUtil.GetDisplayName returns.
                    Global.UserAgent.GetMyName(true);
                }
                catch { }

                var displayNameMenu = Menus.FirstOrDefault(p => p.Title == AppResources.Phone_DisplayNameSettingPage_Title);
                if (displayNameMenu != null) displayNameMenu.Option = CommonUtil.GetDisplayName();
            });

            // Builds the initial list; because Menus is still null here, this also creates the
            // collection and highlights its first entry.
            BuildSettingMenus();

            // The parameter must be the SettingMenu itself; the command forwards to that entry's
            // own command, so the blocking check in SettingMenu applies here too. The second
            // lambda makes the command always executable.
            MenuCommand = new Command<SettingsPageViewModel.SettingMenu>(p =>
            {
                p.MenuCommand.Execute(null);
            },
            key =>
            {
                return true;
            });
        }

        #endregion

        /// <summary>
        /// Removes the three subscriptions made in the constructor. Nothing in this class calls it,
        /// so the owner must call it when the page is discarded or the handlers keep responding.
        /// </summary>
        public void Dispose()
        {
            Microsoft.Maui.Controls.MessagingCenter.Unsubscribe<string>(this, "MainGroupChanged");
            Microsoft.Maui.Controls.MessagingCenter.Unsubscribe<string>(this, "ChannelSettingChanged");
            Microsoft.Maui.Controls.MessagingCenter.Unsubscribe<string>(this, "DisplayNameChanged");
        }

        #region Properties / Navigation

        /// <summary>
        /// Localized navigation bar title; it is read-only and raises no change notification.
        /// </summary>
        public string NavigationBarTitle
        {
            get
            {
                return AppResources.SettingPage_Title;
            }
        }

        #endregion

        #region MenuCommand

        /// <summary>
        /// Bound command that takes a SettingMenu as its parameter and executes that entry's own
        /// command.
        /// </summary>
        public ICommand MenuCommand { get; set; }

        #endregion

        #region Menu

        /// <summary>
        /// Created once by the first BuildSettingMenus call and afterwards only cleared and
        /// refilled in place, so bindings keep observing the same collection instance.
        /// </summary>
        public ObservableCollection<SettingsPageViewModel.SettingMenu> Menus { get; private set; }

        /// <summary>
        /// Hold the most recently created main group and display name entries; each
        /// BuildSettingMenus call that includes those entries replaces these references.
        /// </summary>
        private SettingsPageViewModel.SettingMenu _mainGroupMenu;
        private SettingsPageViewModel.SettingMenu _displayNameMenu;

        private SettingsPageViewModel.SettingMenu _selectedItem;
        /// <summary>
        /// Assigning the current value does nothing. Otherwise the new entry gets the highlight
        /// color and the previous one turns transparent, so only the selected entry is highlighted.
        /// Assigning null just clears the old highlight.
        /// </summary>
        public SettingsPageViewModel.SettingMenu SelectedMenu
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem == value) return;

                var prev = _selectedItem;
                _selectedItem = value;

                // 選択色をリセット
                if (_selectedItem != null)
                {
                    // The resource key must exist in the application resources and hold a Color,
                    // or the lookup or cast throws.
                    _selectedItem.BackgroundColor = (Color)Application.Current.Resources["SelectedColor_HeighLight"];
                }
                if (prev != null)
                {
                    prev.BackgroundColor = Colors.Transparent;
                }

                OnPropertyChanged("SelectedMenu");
            }
        }

        /// <summary>
        /// Example: a display name of "Sales" + NewLine + "Team 1" gives "[Sales] Team 1". With
        /// three lines only the first two are used, and a name without a line break is returned
        /// unchanged. With no main group the result is an empty string.
        /// </summary>
        public string DisplayMyMainGroup
        {
            get
            {
                if (GroupManager.MyMainGroup != null)
                {
                    // Splits on Environment.NewLine, so the separator must be the platform's own
                    // line ending for the bracketed form to appear.
                    var splitted = GroupManager.GetDisplayGroupName(GroupManager.MyMainGroup).Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    if (splitted.Length > 1)
                    {
                        return string.Format("[{0}] {1}", splitted[0], splitted[1]);
                    }
                    else
                    {
                        return splitted[0];
                    }
                    
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Shows the last number in the channel's Nos sequence; for example, Nos of 3, 7 gives "7".
        /// No channel or an empty sequence gives an empty string.
        /// </summary>
        public string DisplayMyChannel
        {
            get
            {
                if (ChannelSettingManager.MyChannel != null && ChannelSettingManager.MyChannel.Nos.Count() > 0)
                {
                    return ChannelSettingManager.MyChannel.Nos.Last().ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the entries and restores the selection by position, not identity. Example: with
        /// index 6 selected and a rebuilt list of 5 entries, the selection falls back to the last
        /// entry, index 4. When titles are unchanged the old collection is kept, so the same object
        /// is re-selected and the setter does nothing.
        /// </summary>
        public void RefreshAdminSettings()
        {
            // Snapshots the list before rebuilding, because the rebuild may clear Menus in place
            // and the old position must be found first.
            var oldMenus = Menus.ToArray();
            var selectedMenuIndex = Array.IndexOf(oldMenus, SelectedMenu);

            BuildSettingMenus();

            if (Menus.Count > selectedMenuIndex)
            {
                SelectedMenu = Menus[selectedMenuIndex];
            }
            else
            {
                SelectedMenu = Menus[Menus.Count - 1];
            }
        }

        #region IKeyEventHandler

        /// <summary>
        /// Returns true for the center key and the four direction keys, and false for anything else
        /// so the caller can handle it. Down and Right both advance, Up and Left both go back.
        /// Movement stops at either end rather than wrapping.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            var prev = 0;
            // Array snapshot used for index lookups. The new selection is read from Menus, which
            // holds the same items in the same order at this point.
            var tmps = Menus.ToArray();

            switch (keyEvent)
            {
                case KeyEvents.CenterKeyDown:
                    {
                        if (SelectedMenu != null)
                        {
                            // Runs through the entry's command, so the blocking flag is honoured
                            // exactly as it is for a tap.
                            SelectedMenu.MenuCommand.Execute(null);
                        }
                        return true;
                    }
                case KeyEvents.DownKeyDown:
                case KeyEvents.RightKeyDown:
                    {
                        // Example with five entries: at index 4, 5 > 5 fails and the selection
                        // stays. With no selection, IndexOf returns -1 and the first entry, index
                        // 0, is chosen.
                        prev = Array.IndexOf(tmps, SelectedMenu);
                        if (tmps.Length > prev + 1)
                        {
                            SelectedMenu = Menus[prev + 1];
                        }
                        return true;
                    }
                case KeyEvents.UpKeyDown:
                case KeyEvents.LeftKeyDown:
                    {
                        prev = Array.IndexOf(tmps, SelectedMenu);
                        // At index 0, prev - 1 is -1 and nothing moves. With no selection prev is
                        // -1 and the check also fails, so Up and Left never create a selection.
                        if ((tmps.Length > prev - 1) && (prev - 1 >= 0))
                        {
                            SelectedMenu = Menus[prev - 1];
                        }
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Adds entries in a fixed display order. The handheld layout flag gates handheld-only
        /// pages, the admin FunctionRestrictions flags gate feature pages, and device capabilities
        /// gate PTT and audio. Developer mode gates the developer page and, on handheld layouts,
        /// the exit entry. The maintenance and about entries are always added, so the list is never
        /// empty.
        /// </summary>
        private void BuildSettingMenus()
        {
            List<SettingMenu> menus = new();

            if (IsHandyLayout)
            {
                // The launcher entry appears only when at least one launcher setting exists.
                if (Settings.LauncherSettings != null && Settings.LauncherSettings.Count > 0)
                {
                    menus.Add(new SettingMenu(this, AppResources.AppLauncherPage_Title, AppResources.AppLauncherPage_Comment, SelectLauncher));
                }
            }
            if (Settings.AdminSettings.FunctionRestrictions.GroupSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.Phone_MyGroupSettingPage_Title, AppResources.Phone_MyGroupSettingPage_Comment, SelectMyGroupSetting));

                // Keeps a reference to the main group entry and fills its Option right away, so
                // the row shows the current main group text.
                _mainGroupMenu = new SettingMenu(this, AppResources.Phone_MainGroupSettingPage_Title, AppResources.Phone_MainGroupSettingPage_Comment, SelectMainGroupSetting);
                _mainGroupMenu.Option = DisplayMyMainGroup;
                menus.Add(_mainGroupMenu);
            }
            if (Settings.AdminSettings.FunctionRestrictions.ChannelSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.Phone_ChannelSettingPage_Title, AppResources.Phone_ChannelSettingPage_Comment, SelectChannelNameSetting));
            }
            // The MLoca setting entry depends only on its restriction flag, not on the layout.
            if (Settings.AdminSettings.FunctionRestrictions.MLocaSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.MLocaSettingPage_Title, AppResources.MLocaSettingPage_Comment, SelectMLocaSetting));
            }
            // Several handheld-only entries also need their own restriction flag. The incoming,
            // emergency, key lock, update and device entries need only the handheld layout.
            if (IsHandyLayout && Settings.AdminSettings.FunctionRestrictions.MLocaUserSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.MLocaUserSettingPage_Title, AppResources.MLocaUserSettingPage_Comment, SelectMLocaUserSetting));
            }
            if (IsHandyLayout && Settings.AdminSettings.FunctionRestrictions.ChatSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.ChatSettingPage_Title, AppResources.ChatSettingPage_Comment, SelectChatSetting));
            }
            if (IsHandyLayout && Settings.AdminSettings.FunctionRestrictions.EndCallSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.EndCallSettingPage_Title, AppResources.EndCallSettingPage_Comment, SelectCallSettings));
            }
            if (IsHandyLayout)
            {
                menus.Add(new SettingMenu(this, AppResources.IncomingSettingPage_Title, AppResources.IncomingSettingPage_Comment, SelectIncomingSetting));
            }
            // Call rejection needs both device support and the setting to be enabled; it does not
            // depend on the layout.
            if (CallRejectionUtility.CheckDevice() && Settings.CallRejection.UseCallRejection)
            {
                menus.Add(new SettingMenu(this, AppResources.CallRejectionSettingPage_Title, AppResources.CallRejectionSettingPage_Comment, SelectCallRejectiongSetting));
            }
            if (IsHandyLayout && Settings.AdminSettings.FunctionRestrictions.MissedCallSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.NotificationSettingPage_Title, AppResources.NotificationSettingPage_Comment, SelectNotificationSetting));
            }
            if (IsHandyLayout && Settings.AdminSettings.FunctionRestrictions.Monitoring)
            {
                menus.Add(new SettingMenu(this, AppResources.MonitoringSettingPage_Title, AppResources.MonitoringSettingPage_Comment, SelectMonitoringSetting));
            }
            // The display name entry gets the current name as its Option so the row shows it
            // immediately.
            if (Settings.AdminSettings.FunctionRestrictions.NameChange)
            {
                _displayNameMenu = new SettingMenu(this, AppResources.Phone_DisplayNameSettingPage_Title, AppResources.Phone_DisplayNameSettingPage_Comment, SelectDisplayNameSetting);
                _displayNameMenu.Option = CommonUtil.GetDisplayName();
                menus.Add(_displayNameMenu);
            }
            

            // The device info service must be registered globally; it is resolved again on every
            // build.
            var device = DependencyService.Get<IDeviceInfo>(DependencyFetchTarget.GlobalInstance);
            if (device.EnablePttSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.PttButtonSettingPage_Title, AppResources.PttButtonSettingPage_Comment, SelectPttButtonSetting));
            }
            if (device.EnableAudioSetting)
            {
                menus.Add(new SettingMenu(this, AppResources.AudioSettingPage_Title, AppResources.AudioSettingPage_Comment, SelectAudioSetting));
            }
            if (IsHandyLayout)
            {
                menus.Add(new SettingMenu(this, AppResources.EmergencySettingPage_Title, AppResources.EmergencySettingPage_Comment, SelectEmergencySetting));
            }
            if (IsHandyLayout)
            {
                menus.Add(new SettingMenu(this, AppResources.KeyLockSettingPage_Title, AppResources.KeyLockSettingPage_Comment, SelectKeyLockSetting));
            }
            if (IsHandyLayout && Settings.AdminSettings.FunctionRestrictions.DrivingMode)
            {
                menus.Add(new SettingMenu(this, AppResources.DrivingMode_Setting_Title, AppResources.DrivingMode_Setting_Comment, SelectDriveModeSetting));
            }

            // Maintenance and about are added unconditionally; they guarantee at least two
            // entries.
            menus.Add(new SettingMenu(this, AppResources.Phone_MeintePage_Title, AppResources.Phone_MeintePage_Comment, SelectMeinte));
            menus.Add(new SettingMenu(this, AppResources.Phone_AboutAppPage_Title, AppResources.Phone_AboutAppPage_Comment, SelectAboudApp));
            if (IsHandyLayout)
            {
                menus.Add(new SettingMenu(this, AppResources.UpdatePage_Title, AppResources.UpdatePage_Comment, SelectUpdateMenu));
            }
            if (IsHandyLayout)
            {
                menus.Add(new SettingMenu(this, AppResources.DeviseSettingPage_Title, AppResources.DeviseSettingPage_Comment, SelectDeviceSettingMenu));
            }
            // Exit always appears on non-handheld layouts, and on handheld layouts only in
            // developer mode.
            if (!IsHandyLayout || Settings.IsDeveloperMode)
            {
                menus.Add(new SettingMenu(this, AppResources.Phone_AppEnd_Title, AppResources.Phone_AppEnd_Comment, SelectExitMenu));
            }
            if (Settings.IsDeveloperMode)
            {
                menus.Add(new SettingMenu(this, AppResources.DeveloperPage_Title, AppResources.DeveloperPage_Comment, SelectDevMode));
            }

            // データソースのセットアップ
            if (Menus == null)
            {
                Menus = new ObservableCollection<SettingMenu>(menus);
                OnPropertyChanged("Menus");

                // First cannot fail here because at least two entries are always added.
                SelectedMenu = Menus.First();
            }
            else
            {
                // リフレッシュ
                var isEqual = new SettingMenuComparer();

                // Compares only by title, in both directions, so the collection is replaced only
                // when an entry was added or removed. A new order, or new Option texts, with
                // identical titles leaves the existing items in place. Replacing clears and
                // refills the collection rather than assigning a new one, which keeps the bound
                // instance.
                if (Menus.Except(menus, isEqual).Count() > 0 || menus.Except(Menus, isEqual).Count() > 0)
                {
                    Menus.Clear();
                    foreach (var item in menus)
                    {
                        Menus.Add(item);
                    }
                }
            }
        }

        #endregion

        #region Select item actions

        /// <summary>
        /// Loads the caller's group data on a background task behind the progress HUD, builds the
        /// dialog there, then pushes it on the UI dispatcher. A null Subs is turned into an
        /// exception so that case takes the same toast path as a failed fetch.
        /// </summary>
        private async void SelectMyGroupSetting()
        {
            OkCancelDialogPage page = null;
            DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>(DependencyFetchTarget.GlobalInstance).ShowProgress();
            bool success = false;
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                    {
                        GroupSettingInfo settings = Global.UserAgent.GetMyGroup(false);
                        if (settings.Subs == null)
                        {
                            throw new Exception();
                        }

                        page = GroupManager.CreateMyGroupSettingDialog();
                    });
                success = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMyGroupSetting() Failed.", ex);
            }
            finally
            {
                DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>(DependencyFetchTarget.GlobalInstance).Dismiss();
            }

            // The toast appears after the HUD has already been dismissed in the finally block.
            if (!success)
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.GroupSettingPage_GetGroupInfo_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            }

            // When no dialog was built no push follows, so the block is released directly here.
            if (page != null)
            {
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMyGroupSetting() SafePushModalAsync Failed.", ex);
                    }
                    finally
                    {
                        _pageShowBlocking = false;
                    }
                });
            }
            else
            {
                _pageShowBlocking = false;
            }
        }

        /// <summary>
        /// Same two-phase flow as the group setting entry, differing only in the dialog it builds;
        /// changes to the fetch or error handling apply to both.
        /// </summary>
        private async void SelectMainGroupSetting()
        {
            DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>(DependencyFetchTarget.GlobalInstance).ShowProgress();
            OkCancelDialogPage page = null;
            bool success = false;
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                    {
                        var settings = Global.UserAgent.GetMyGroup(false);
                        if (settings.Subs == null)
                        {
                            throw new Exception();
                        }

                        page = GroupManager.CreateMainGroupSettingDialog();
                    });
                success = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMainGroupSetting() Failed.", ex);
            }
            finally
            {
                DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>(DependencyFetchTarget.GlobalInstance).Dismiss();
            }

            if (!success)
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.GroupSettingPage_GetGroupInfo_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            }

            if (page != null)
            {
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMainGroupSetting() SafePushModalAsync Failed.", ex);
                    }
                    finally
                    {
                        _pageShowBlocking = false;
                    }
                });
            }
            else
            {
                _pageShowBlocking = false;
            }
        }

        /// <summary>
        /// Runs two HUD-covered background phases. First it checks that channels can be fetched and
        /// loads all groups and the caller's group. Then it builds the channel dialog for the main
        /// group's Cd. Each failure shows its own toast, releases the block and returns without
        /// pushing.
        /// </summary>
        private async void SelectChannelNameSetting()
        {
            Plugin.Galrinor.Models.Group[] allGroups = null;
            GroupSettingInfo myGroup = null;

            DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>(DependencyFetchTarget.GlobalInstance).ShowProgress();
            bool success = false;
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                    {
                        var channels = Global.UserAgent.GetMyChannels(false);
                        if (channels == null)
                        {
                            throw new Exception();
                        }

                        allGroups = Global.UserAgent.GetAllGroups(false).ToArray();
                        myGroup = Global.UserAgent.GetMyGroup(false);
                    });
                success = true;
            }
            catch (Exception e)
            {
                EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectChannelNameSetting() Failed 1.", e);
            }
            finally
            {
                DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>(DependencyFetchTarget.GlobalInstance).Dismiss();
            }

            // A failure in the first phase shows the main-group-not-set message, the same text
            // used for the missing-main-group case below.
            if (!success)
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_MainGroupNotset_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                _pageShowBlocking = false;
                return;
            }

            #region チャンネル設定
            // The dialog needs at least one group and a main group; otherwise the
            // main-group-not-set toast is shown instead.
            if (allGroups.Length != 0 && myGroup.Main != null)
            {
                DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>(DependencyFetchTarget.GlobalInstance).ShowProgress();

                success = false;
                OkCancelDialogPage page = null;
                try
                {
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        // Builds the dialog on a background task from the main group's Cd loaded
                        // in the first phase.
                        page = ChannelSettingManager.CreateChannelSettingDialog(myGroup.Main.Cd);
                    });
                    success = true;
                }
                catch (Exception e)
                {
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectChannelNameSetting() Failed 2.", e);
                }
                finally
                {
                    DependencyService.Get<Galrinor.Shared.ViewHelpers.IHUDProvider>(DependencyFetchTarget.GlobalInstance).Dismiss();
                }

                if (!success)
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.ChannelSettingPage_GetChannelInfo_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                    _pageShowBlocking = false;
                    return;
                }

                // Reached only when the dialog was built; the block is released once the push
                // ends, whether it succeeds or fails.
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectChannelNameSetting() SafePushModalAsync Failed.", ex);
                    }
                    finally
                    {
                        _pageShowBlocking = false;
                    }
                });
            }
            else
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_MainGroupNotset_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                _pageShowBlocking = false;
            }
            #endregion
        }

        /// <summary>
        /// Opens the end-call mode page without fetching any data first; the block is released once
        /// the push completes or fails.
        /// </summary>
        private void SelectEndCallSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var view = new EndCallModeSettingContentView();
                    var page = new EndCallModeSettingPage(AppResources.EndCallSettingPage_Title, view, null);

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectEndCallSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// Passes true as a second push argument, while the other entries use the one-argument
        /// form.
        /// </summary>
        private void SelectCallSettings()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                var page = new CallSettingsPage();
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page, true);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectCallSettings() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// The page is built inside the try, so constructor errors are logged by the same catch,
        /// and the finally always releases the block.
        /// </summary>
        private void SelectIncomingSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = new IncomingSettingPage();

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectIncomingSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        private void SelectCallRejectiongSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    // The dialog comes from CallRejectionDisplayManager instead of a page
                    // constructor; errors while creating it are logged like push errors.
                    var page = CallRejectionDisplayManager.CreateSettingDialog();
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectCallRejectiongSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// The dialog's confirm callback releases the block and returns the result of the content
        /// view model's Regist. The finally releases the block again once the push has finished.
        /// </summary>
        private void SelectNotificationSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var view = new NotificationSettingContentsView();
                    var page = new OkCancelDialogPage(AppResources.NotificationSettingPage_Title, string.Empty, view, null,
                        null,
                        () =>
                        {
                            _pageShowBlocking = false;
                            return view.ViewModel.Regist();
                        },
                        false, false);

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectNotificationSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// Same dialog pattern as the notification entry, using the monitoring content view.
        /// </summary>
        private void SelectMonitoringSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var view = new MonitoringSettingContentsView();
                    var page = new OkCancelDialogPage(AppResources.MonitoringSettingPage_Title, string.Empty, view, null,
                        null,
                        () =>
                        {
                            _pageShowBlocking = false;
                            return view.ViewModel.Regist();
                        },
                        false, false);

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMonitoringSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// Display name changes are saved through this dialog. The label in the list changes only
        /// when a DisplayNameChanged message arrives.
        /// </summary>
        private void SelectDisplayNameSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var view = new DisplayNameSettingContentView();
                    var page = new OkCancelDialogPage(AppResources.Phone_DisplayNameSettingPage_Title, string.Empty, view, null,
                        null,
                        () =>
                        {
                            _pageShowBlocking = false;
                            return view.ViewModel.Regist();
                        },
                        false, false);

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectDisplayNameSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// Same dialog pattern, but the callback saves through SaveSettings instead of Regist.
        /// </summary>
        private void SelectPttButtonSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var view = new PttButtonSettingContentView();
                    var page = new OkCancelDialogPage(AppResources.PttButtonSettingPage_Title, string.Empty, view, null,
                        null,
                        () =>
                        {
                            _pageShowBlocking = false;
                            return view.ViewModel.SaveSettings();
                        },
                        false, false);

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectPttButtonSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// Opens the audio page directly, with no data loaded first.
        /// </summary>
        private void SelectAudioSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = new AudioSettingPage();

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectAudioSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// Opens the emergency page directly; the finally releases the block on success and on
        /// failure.
        /// </summary>
        private void SelectEmergencySetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = new EmergencySettingPage();

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectEmergencySetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        private void SelectMLocaSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = new MLocaSettingPage();

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMLocaSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// If fetching chat users on the background task throws, a toast is shown, the block is
        /// released and the page is not opened.
        /// </summary>
        private async void SelectMLocaUserSetting()
        {
            DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance).ShowProgress();
            bool success = false;
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    IEnumerable<User> includes = ContactListUtility.GetChatUsers(false, false);
                });
                success = true;
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMLocaUserSetting() Failed.", ex);
            }
            finally
            {
                DependencyService.Get<IHUDProvider>(DependencyFetchTarget.GlobalInstance).Dismiss();
            }

            if (!success)
            {
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.MLocaUserModeSettingPage_GetUsers_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                _pageShowBlocking = false;
                return;
            }

            // Reached only after the fetch succeeded; the page and its content view are created on
            // the UI dispatcher.
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var view = new MLocaUserModeSettingContentView();
                    var page = new MLocaUserModeSettingPage(AppResources.MLocaUserSettingPage_Title, view, null);

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMLocaUserSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        /// <summary>
        /// Opens the chat settings page directly, with the usual logging and release of the block.
        /// </summary>
        private void SelectChatSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = new ChatSettingPage();

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectChatSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        private void SelectDriveModeSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = new DrivingModeSettingPage();

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectDriveModeSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        private void SelectKeyLockSetting()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = new KeyLockSettingPage();

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectKeyLockSetting() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }
        
        /// <summary>
        /// Opens the launcher page; this entry exists only when launcher settings are present.
        /// </summary>
        private void SelectLauncher()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var page = new LauncherPage();

                    await Application.Current.MainPage.Navigation.SafePushModalAsync(page);
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectLauncher() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }


        /// <summary>
        /// Releases the block before the password dialog opens, so the menu stays usable while the
        /// dialog is shown. Only the Save button continues, and the entered text goes to
        /// ShowMaintePage for checking.
        /// </summary>
        private void SelectMeinte()
        {
            _pageShowBlocking = false;

            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var result = await DependencyService.Get<IEntryAlertService>().ShowTextDialog2(AppResources.Popup_Msg_Request_Password, AppResources.Btn_OK, PASS_DIGIT);
                    if (result.PressedButtonType == PressedButton.Save)
                    {
                        ShowMaintePage(result.Text);
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectMeinte() Failed.", ex);
                }
            });
        }

        private void SelectAboudApp()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(new AboutAppPage());
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectAboudApp() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }

        private void SelectUpdateMenu()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(new UpdatePage());
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectUpdateMenu() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }



        private void SelectDeviceSettingMenu()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(new DeviceSettingPage());
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectDeviceSettingMenu() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }



        /// <summary>
        /// Asks for confirmation first. On Yes it tries to suspend the app monitor: when that
        /// succeeds, a toast is shown and the exit waits 2000 ms so the toast stays on screen;
        /// otherwise the app exits at once. Choosing No just releases the block.
        /// </summary>
        private void SelectExitMenu()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    var result = await DependencyService.Get<IEntryAlertService>().ShowOKCancelDialog2(AppResources.Popup_Msg_AppEnd, AppResources.Btn_Yes, AppResources.Btn_No);
                    if (result.PressedButtonType == PressedButton.Save)
                    {
                        // アプリケーションを終了
                        bool ret = DependencyService.Get<IApplicationService>(DependencyFetchTarget.GlobalInstance).SuspendAppMonitor();
                        if (ret)
                        {
                            DependencyService.Get<IEntryAlertService>().ShowToast("AppMonitor will pause.", false);
                            await System.Threading.Tasks.Task.Delay(2000);
                            App.Exit();
                        }
                        else
                        {
                            App.Exit();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectExitMenu() Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }


        private void SelectDevMode()
        {
            Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    await Application.Current.MainPage.Navigation.SafePushModalAsync(new DeveloperPage());
                }
                catch (Exception ex)
                {
                    // 登録エラー
                    EventLogger.LogError("iMESH", "SettingsPageViewModel.SelectDevMode() SafePushModalAsync Failed.", ex);
                }
                finally
                {
                    _pageShowBlocking = false;
                }
            });
        }
        #endregion

        #region Show pages

        /// <summary>
        /// Compares the entry with the admin maintenance password by plain string equality. A
        /// mismatch shows a toast and opens nothing. Unlike the menu actions, this method does not
        /// touch the blocking flag.
        /// </summary>
        public void ShowMaintePage(string entry)
        {
            // メンテパスワード確認
            if (entry != Settings.AdminSettings.MaintePassword)
            {
                // 一致しません.
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_MaintePasswordSetting_Invalid, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            }
            else
            {
                // The push is dispatched; a push failure is only logged.
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(new MaintePage());
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "SettingsPageViewModel.ShowMaintePage() SafePushModalAsync Failed.", ex);
                    }
                });
            }
        }

        #endregion

        #region Menu class

        /// <summary>
        /// One row of the list: a title, a comment, an Option text shown beside them, and a
        /// highlight color. It holds the owning view model so its command can share that model's
        /// blocking flag and selection.
        /// </summary>
        public class SettingMenu : ViewModelBase
        {
            private SettingsPageViewModel _settingsPageViewModel;

            private Color _backgroundColor = Colors.Transparent;

            public SettingMenu(SettingsPageViewModel settingsPageViewModel, string title, string comment, Action action)
            {
                Title = title;
                Comment = comment;
                MenuAction = action;
                _settingsPageViewModel = settingsPageViewModel;
                // The command ignores its parameter. It refuses while another page is being
                // opened; otherwise it sets the block, selects this entry and runs the action,
                // which then becomes responsible for releasing the block.
                MenuCommand = new Command<string>(key =>
                {
                    if (_settingsPageViewModel._pageShowBlocking)
                    {
                        // メッセージ連打防止対応
                        return;
                    }

                    _settingsPageViewModel._pageShowBlocking = true;

                    _settingsPageViewModel.SelectedMenu = this;
                    this.MenuAction();
                });
            }

            public string Title { get; set; }

            public string Comment { get; set; }

            private string _option = string.Empty;
            /// <summary>
            /// Raises change notification on every set, even when the value is unchanged, so bound
            /// labels refresh.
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

            /// <summary>
            /// Written by SelectedMenu to show or clear the highlight; it notifies on every set.
            /// </summary>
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

            /// <summary>
            /// Private, so an entry's action runs only through MenuCommand and its blocking check.
            /// </summary>
            private Action MenuAction { get; set; }
        }

        #endregion

        /// <summary>
        /// Treats entries as equal when their titles match, which lets BuildSettingMenus compare
        /// newly built entries with existing ones. Hash codes are taken from the title too, keeping
        /// them consistent with Equals.
        /// </summary>
        private class SettingMenuComparer : IEqualityComparer<SettingMenu>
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
