/*
 * Builds a launcher screen's menu from the configured launcher settings and tracks one highlighted
 * entry that arrow and center key events move or run. Selection lives in a single field, and
 * setting it paints the new entry with a resource color and resets the previous one to
 * transparent. Each entry's command first makes itself the selection, then dispatches its launch
 * through an application service on the UI dispatcher. RefreshAdminSettings rebuilds the list from
 * settings and keeps the highlight at the same index where it can.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using static Plugin.Galrinor.Models.Launcher;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Galrinor.Screens
{
	public class LauncherPageViewModel : ViewModelBase, IKeyEventHandler
	{
        private LauncherMenu _selectedItem;
       
        public LauncherPageViewModel()
        {
            // The first build finds Launchers null, so it creates the collection and selects
            // First(), which throws InvalidOperationException when Settings.LauncherSettings is
            // empty.
            BuildSettingMenus();

            // Forwards to the passed entry's own command, so invoking this both selects that entry
            // and launches it; the can-execute check always returns true.
            MenuCommand = new Command<LauncherMenu>(
                p => { p.MenuCommand.Execute(null); },
                key => { return true; });
        }

        public string NavigationBarTitle
        { 
            get { return AppResources.AppLauncherPage_Title; }
        }

        public ICommand MenuCommand { get; set; }


        public ObservableCollection<LauncherMenu> Launchers { get; private set; }

        public LauncherMenu SelectedMenu
        {
            set
            {
                // Reference comparison: assigning the current entry again changes no colors and
                // raises no notification.
                if (_selectedItem != value)
                {
                    var oldSelectedItem = _selectedItem;
                    _selectedItem = value;
                    if (_selectedItem != null)
                    {
                        // The new entry is highlighted before the old one is cleared; the color
                        // comes from the application resource dictionary.
                        _selectedItem.BackgroundColor = (Color)Application.Current.Resources["SelectedColor_HeighLight"];
                    }

                    if (oldSelectedItem != null)
                    {
                        oldSelectedItem.BackgroundColor =  Colors.Transparent;
                    }

                    OnPropertyChanged(nameof(SelectedMenu));
                }
            }
            get { return _selectedItem; }
        }

        private void BuildSettingMenus()
        {
            var exportedList = new List<LauncherMenu>();
            foreach (var vm in Settings.LauncherSettings)
            {
                exportedList.Add(new LauncherMenu(this, vm));
            }

            if (Launchers == null)
            {
                Launchers = new ObservableCollection<LauncherMenu>(exportedList);
                OnPropertyChanged(nameof(Launchers));
                SelectedMenu = Launchers.First();
            }
            else
            {
                // Two entries count as equal when their settings share LaunchApplicationType and
                // DisplayName, not when they are the same object.
                var comparer = new LauncherMenuComparer();
                // Except works on distinct sets, so the list is replaced only when one side holds
                // an entry the other lacks; old [camera, gallery] against new [gallery, camera]
                // leaves the existing objects, and their highlight, untouched.
                if (Launchers.Except(exportedList, comparer).Count() > 0 || exportedList.Except(Launchers, comparer).Count() > 0)
                {
                    // After Clear the previously selected object is no longer in Launchers, so
                    // callers must choose a new selection, as RefreshAdminSettings does.
                    Launchers.Clear();
                    foreach (var item in exportedList)
                    {
                        Launchers.Add(item);
                    }
                }
            }
        }
        
        
        public void RefreshAdminSettings()
        {
            var onlyItems = Launchers.ToArray();
            // IndexOf gives -1 when nothing is selected.
            var selectedIndex = Array.IndexOf(onlyItems, SelectedMenu);
            BuildSettingMenus();
            if (Launchers.Count == 0)
            {
                SelectedMenu = null;
            }
            else if (Launchers.Count > selectedIndex)
            {
                // Math.Max turns -1 into 0, and the entry at the old index is a new object after a
                // rebuild, so it is reassigned and highlighted; with index 3 and 5 entries, index
                // 3 is chosen.
                SelectedMenu = Launchers[Math.Max(selectedIndex, 0)];
            }
            else
            {
                // Reached when the list shrank below the old index: index 3 with 2 entries selects
                // index 1.
                SelectedMenu = Launchers[Launchers.Count - 1];
            }
        }
        
        public bool OnKeyEvent (string keyEvent)
        {
            var selectedItemIndex = 0;
            var onlyItems = Launchers.ToArray();

            switch (keyEvent)
            {
                case "UpKeyDown":
                case "LeftKeyDown":
                    selectedItemIndex = Array.IndexOf(onlyItems, SelectedMenu);
                    // Moves up only from index 1 or more; at the top, or with no selection (-1
                    // gives -2), nothing changes but the key still counts as handled.
                    if (onlyItems.Length > selectedItemIndex - 1 && selectedItemIndex - 1 >= 0)
                    {
                        SelectedMenu = Launchers[selectedItemIndex - 1];
                    }

                    return true;

                case "DownKeyDown":
                case "RightKeyDown":
                    selectedItemIndex = Array.IndexOf(onlyItems, SelectedMenu);
                    // With no selection, -1 + 1 = 0 selects the first entry; at the last entry
                    // nothing moves.
                    if (onlyItems.Length > selectedItemIndex + 1)
                    {
                        SelectedMenu = Launchers[selectedItemIndex + 1];
                    }
                    return true;

                case "CenterKeyDown":
                    if (SelectedMenu!= null)
                    {
                        SelectedMenu.MenuCommand.Execute(null);
                    }
                    return true;


                default:
                    break;
            }

            // Only the five named key events are reported as handled.
            return false;
        }


        public class LauncherMenu : ViewModelBase
        {
            private LauncherPageViewModel _launcherPageViewModel;
            private Color _backgroundColor = Colors.Transparent;
            private string _option = string.Empty;

            public LauncherMenu(LauncherPageViewModel launcherPageViewModel, LauncherSetttig launcher)
            {
                Launcher = launcher;


                // Types 1, 2, 30 and 31 always show localized names; other types use the setting's
                // DisplayName, or the enum name when it is null or empty.
                if (Launcher.LaunchApplicationType == 1)
                {
                    DisplayName = AppResources.AppLauncherPage_camera_name;
                }
                else if (Launcher.LaunchApplicationType == 2)
                {
                    DisplayName = AppResources.AppLauncherPage_gallery_name;
                }
                else if (Launcher.LaunchApplicationType == 30)
                {
                    DisplayName = AppResources.AppLauncherPage_telephone_name;
                }
                else  if (Launcher.LaunchApplicationType == 31)
                {
                    DisplayName = AppResources.AppLauncherPage_messages_name;
                }
                else if (string.IsNullOrEmpty(Launcher.DisplayName))
                {
                    // Casting a number that is no defined member of the enum makes ToString return
                    // the number as text.
                    DisplayName = ((Plugin.Galrinor.Models.Launcher.ApplicationType)Launcher.LaunchApplicationType).ToString();
                }
                else
                {
                    DisplayName = Launcher.DisplayName;
                }
                
                // The launch is posted to the UI dispatcher, and any exception from resolving or
                // calling the service is swallowed, so a failed launch shows nothing.
                MenuAction = () =>
                {
                    Application.Current.Dispatcher.Dispatch(() =>
                    {
                        try
                        {
                            IApplicationService app = DependencyService.Get<IApplicationService>();
                            app.ExecuteAppLaunch(Launcher);
                        }
                        catch
                        {

                        }
                    });
                };

                _launcherPageViewModel = launcherPageViewModel;

                MenuCommand = new Command<string>(
                    key => {
                        // Selecting before launching keeps the highlight on the tapped entry.
                        _launcherPageViewModel.SelectedMenu = this;
                        MenuAction();
                    });
            }

            public LauncherSetttig Launcher { get; set; }

            public string DisplayName { get; set; }
            
            public ICommand MenuCommand { get; set; }

            public Color BackgroundColor
            {
                set
                {
                    _backgroundColor = value;
                    OnPropertyChanged(nameof(BackgroundColor));
                }
                get { return _backgroundColor; }
            }

            public void ClearBackgroundColor()
            {
                BackgroundColor = Colors.Transparent;
            }
            private Action MenuAction { get; set; }
        }

        private class LauncherMenuComparer : IEqualityComparer<LauncherMenu>
        {
            public bool Equals(LauncherMenu objA, LauncherMenu objB)
            {
                return objA.Launcher.LaunchApplicationType == objB.Launcher.LaunchApplicationType &&
                    objA.Launcher.DisplayName == objB.Launcher.DisplayName;
            }

            public int GetHashCode(LauncherMenu obj)
            {
                // The hash uses DisplayName only, so entries that share a name but differ in type
                // land in the same bucket and Equals tells them apart; a null setting or name
                // hashes to 0.
                if (obj?.Launcher == null || obj.Launcher.DisplayName == null) return 0;

                return obj.Launcher.DisplayName.GetHashCode();
            }
        }
    }
}
