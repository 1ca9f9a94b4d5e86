/*
 * Builds the device settings list and keeps one entry highlighted as the selection. Each
 * SettingMenu holds a title, a comment and an action. Running an entry's command first makes it
 * the page's SelectedMenu, which moves the highlight colour from the old entry to the new one, and
 * then runs the action. Hardware key events move the selection through Menus or run the selected
 * entry. Each action posts a call to the platform IApplicationService that opens the matching
 * system setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Resx;

namespace Galrinor.Views
{
    public class DeviceSettingPageViewModel : ViewModelBase, IKeyEventHandler
    {
        /// <summary>
        /// One row of the settings list. It keeps a back reference to the owning page view model so
        /// that its command can update the page's selection before it runs its own action.
        /// </summary>
        public class SettingMenu : ViewModelBase
        {
            public SettingMenu(DeviceSettingPageViewModel DeviceSettingPageViewModel, string title, string comment, Action action)
            {
                this.Title = title;
                this.Comment = comment;
                this.MenuAction = action;
                this._DeviceSettingPageViewModel = DeviceSettingPageViewModel;
                // The string parameter is ignored. Setting SelectedMenu before invoking the action
                // means the entry is highlighted even when this command runs directly and not
                // through OnKeyEvent.
                this.MenuCommand = new Microsoft.Maui.Controls.Command<string>((key) =>
                {
                    this._DeviceSettingPageViewModel.SelectedMenu = this;
                    this.MenuAction.Invoke();
                });
            }

            private DeviceSettingPageViewModel _DeviceSettingPageViewModel;

            /// <summary>
            /// Hides the base class Title with a plain property of its own. The page's
            /// SettingMenuComparer matches entries by this value alone.
            /// </summary>
            public new string Title { get; set; }
            public string Comment { get; set; }
            private string _option = string.Empty;
            /// <summary>
            /// Raises change notification on every set, even when the new value equals the old one.
            /// </summary>
            public string Option
            {
                get
                {
                    return this._option;
                }
                set
                {
                    _option = value;
                    this.OnPropertyChanged(nameof(Option));
                }
            }


            public ICommand MenuCommand { get; set; }

            private Microsoft.Maui.Graphics.Color _backgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            /// <summary>
            /// Starts transparent. The page's SelectedMenu setter switches it between the highlight
            /// resource and transparent, and the notification lets a bound row redraw.
            /// </summary>
            public Microsoft.Maui.Graphics.Color BackgroundColor
            {
                get
                {
                    return this._backgroundColor;
                }
                set
                {
                    this._backgroundColor = value;
                    this.OnPropertyChanged(nameof(BackgroundColor));
                }
            }
            public void ClearBackgroundColor()
            {
                this.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
            }

            private Action MenuAction { get; set; }
        }

        public void Dispose() { }

        public DeviceSettingPageViewModel() : base()
        {
            this.BuildSettingMenus();
            // The page-level command takes the SettingMenu itself as its parameter and forwards to
            // that entry's own command. Selection and action therefore follow the same path as a
            // key press. It can always execute.
            this.MenuCommand = new Microsoft.Maui.Controls.Command<DeviceSettingPageViewModel.SettingMenu>((SettingMenu p) => { p.MenuCommand.Execute(null); }, (key) => true);
        }


        public string NavigationBarTitle { get { return AppResources.DeviseSettingPage_Title; } }
        public ICommand MenuCommand { get; set; }
        public ObservableCollection<SettingMenu> Menus { get; private set; }

        private SettingMenu _selectedItem;
        public SettingMenu SelectedMenu
        {
            get
            {
                return this._selectedItem;
            }
            set
            {
                // Assigning the entry that is already selected does nothing, so there is no
                // redundant colour change or notification.
                if(_selectedItem != value)
                {
                    var oldValue = _selectedItem;

                    _selectedItem = value;
                    if (_selectedItem != null)
                    {
                        // The highlight is read from the application-wide resource dictionary on
                        // each change, so it follows whatever that resource holds at the time.
                        _selectedItem.BackgroundColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["SelectedColor_HeighLight"];
                    }
                    // The old entry is cleared after the new one is lit. When either side is null,
                    // only the other side is touched, so the selection can be set to none.
                    if(oldValue != null)
                    {
                        oldValue.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;
                    }
                    OnPropertyChanged(nameof(SelectedMenu));
                }
            }
        }

        /// <summary>
        /// Returns true for the five arrow and centre key strings it handles, even when the
        /// selection cannot move. Any other key returns false so the caller can handle it
        /// elsewhere.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {

            int selectedIndex = 0;
            // A snapshot array is used for IndexOf, while indexing goes back to Menus, which holds
            // the same order.
            var menus = Menus.ToArray();
            switch (keyEvent)
            {
                
                case "DownKeyDown":
                case "RightKeyDown":
                    // With nothing selected, IndexOf gives -1, so a down move selects index 0.
                    // Example: with four menus and the selection at 3, the test 4 > 4 fails and
                    // the selection stays on the last entry.
                    selectedIndex = Array.IndexOf(menus, SelectedMenu);
                    if (menus.Length > selectedIndex + 1)
                    {
                        SelectedMenu = Menus[selectedIndex + 1];
                    }
                    return true;

                case "UpKeyDown":
                case "LeftKeyDown":
                    selectedIndex = Array.IndexOf(menus, SelectedMenu);
                    // Moves back one entry and stops at the first. Example: with the selection at
                    // 0, the test 0 - 1 >= 0 fails and nothing changes. With no selection (-1),
                    // nothing changes either.
                    if ((menus.Length > selectedIndex - 1) && (selectedIndex - 1 >= 0))
                    {
                        SelectedMenu = Menus[selectedIndex - 1];
                    }
                    return true;

                case "CenterKeyDown":
                    if (SelectedMenu != null)
                    {
                        // Runs the same command as the row itself. That command reassigns the
                        // already selected entry, which changes nothing, and then runs the entry's
                        // action.
                        this.SelectedMenu.MenuCommand.Execute(null);
                    }
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The order of the adds is the on-screen order. The keyboard entry is added only for one
        /// device model, and the file manager entry is added only in developer mode.
        /// </summary>
        private void BuildSettingMenus()
        {
            var menus = new List<SettingMenu>();
            menus.Add(new SettingMenu(this, AppResources.DeviseSettingWifiPage_Title, AppResources.DeviseSettingWifiPage_Comment, SelectWifiSetting));
            menus.Add(new SettingMenu(this, AppResources.DeviseSettingBTPage_Title, AppResources.DeviseSettingBTPage_Comment, SelectBluetoothSetting));

            menus.Add(new SettingMenu(this, AppResources.DeviseSettingPowerPage_Title, AppResources.DeviseSettingPowerPage_Comment, SelectBatterySetting));
            menus.Add(new SettingMenu(this, AppResources.DeviseSettingMobileNetworkPage_Title, AppResources.DeviseSettingMobileNetworkPage_Comment, SelectMobileNetworkSetting));
            var deviceInfo = Microsoft.Maui.Controls.DependencyService.Get<IDeviceInfo>();
            if (deviceInfo.Model == Models.IM560)
            {
                menus.Add(new SettingMenu(this, AppResources.DeviseSettingKeyBoardPage_Title, AppResources.DeviseSettingKeyBoardPage_Comment, SelectKeyBoardSetting));
            }
            menus.Add(new SettingMenu(this, AppResources.DeviseSettingDisplayPage_Title, AppResources.DeviseSettingDisplayPage_Comment, SelectDisplaySetting));
            if (Settings.IsDeveloperMode)
            {
                menus.Add(new SettingMenu(this, AppResources.DeviseSettingFileManagerPage_Title, AppResources.DeviseSettingFileManagerPage_Comment, SelectFileManagerSetting));
            }

            // The first build creates the collection and selects its first entry. That entry
            // exists because five entries are added without conditions.
            if(Menus == null)
            {
                Menus = new ObservableCollection<SettingMenu>(menus);
                OnPropertyChanged(nameof(Menus));
                SelectedMenu = Menus.First();
            }
            else
            {
                var comparer = new SettingMenuComparer();
                // Later builds compare the two lists by title in both directions and rebuild only
                // if a title was added or removed. Except works as a set operation, so a pure
                // reordering does not count as a change. Example: old titles {A, B} and new titles
                // {A, B, C} leave C on the right-hand side, so the list is replaced.
                if((Menus.Except(menus , comparer).Count() > 0) || (menus.Except(Menus, comparer).Count() > 0))
                {
                    // Clearing and re-adding keeps the same collection instance, so bindings to
                    // Menus stay attached and receive the change notifications.
                    Menus.Clear();
                    foreach (var menu in menus)
                    {
                        Menus.Add(menu);
                    }
                }
            }
        }

        /// <summary>
        /// Equality and hash both use only Title, so entries that compare equal also hash alike.
        /// </summary>
        private class SettingMenuComparer : IEqualityComparer<SettingMenu>
        {
            public bool Equals(SettingMenu objA, SettingMenu objB)
            {
                return (objA.Title == objB.Title);
            }

            public int GetHashCode(SettingMenu obj)
            {
                return obj.Title.GetHashCode();
            }
        }

        /// <summary>
        /// Each Select method posts its call to the application's dispatcher and resolves
        /// IApplicationService only when that call runs, so the service call runs on the UI thread.
        /// </summary>
        private void SelectBluetoothSetting()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                Microsoft.Maui.Controls.DependencyService.Get<IApplicationService>().ExecuteBluetoothSetting();
            });
        }

        private void SelectMobileNetworkSetting()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                Microsoft.Maui.Controls.DependencyService.Get<IApplicationService>().ExecuteMobileNetworkSetting();
            });
        }

        private void SelectWifiSetting()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                Microsoft.Maui.Controls.DependencyService.Get<IApplicationService>().ExecuteWifiSetting();
            });
        }

        private void SelectBatterySetting()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                Microsoft.Maui.Controls.DependencyService.Get<IApplicationService>().ExecuteBatterySetting();
            });
        }

        private void SelectFileManagerSetting()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                Microsoft.Maui.Controls.DependencyService.Get<IApplicationService>().ExecuteFileManagerSetting();
            });
        }

        private void SelectUsbModeSetting()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                Microsoft.Maui.Controls.DependencyService.Get<IApplicationService>().ExecuteUsbModeSetting();
            });
        }

        private void SelectKeyBoardSetting()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                Microsoft.Maui.Controls.DependencyService.Get<IApplicationService>().ExecuteKeyBoardSetting();
            });
        }

        private void SelectDisplaySetting()
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
            {
                Microsoft.Maui.Controls.DependencyService.Get<IApplicationService>().ExecuteDisplaySetting();
            });
        }
    }
}
