/*
 * Backs a key-lock settings screen: it builds a fixed list of three lock choices, preselects the
 * one matching the stored setting, and writes selections back to local settings through the
 * SelectedKeyLockType setter. A menu command with key "1" focuses the picker, so PkrKeyLockType
 * needs to be assigned before that command runs.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using static Galrinor.Shared.KeyLockUtility;
using Galrinor.Shared.Resx;

namespace Galrinor.Screens
{
    public class KeyLockSettingPageViewModel : ViewModelBase
    {
        KeyLockTypeViewModel _selectedKeyLockType;

        public KeyLockSettingPageViewModel()
        {
            SelectedKeyLockTypes = new List<KeyLockTypeViewModel>
            {
                    new KeyLockTypeViewModel { LockType = KeyLockType.Off, Name = AppResources.KeyLockSetting_LocKType_Off },
                    new KeyLockTypeViewModel { LockType = KeyLockType.All, Name = AppResources.KeyLockSetting_LocKType_All },
                    new KeyLockTypeViewModel { LockType = KeyLockType.ExcludingPtt, Name = AppResources.KeyLockSetting_LocKType_Ptt }
                };

            // Yields null when the stored type matches none of the three entries; the field is set
            // directly so construction does not write the setting back.
            _selectedKeyLockType = SelectedKeyLockTypes.FirstOrDefault(p => p.LockType == Galrinor.Shared.Data.Local.Settings.KeyLockType);
            OnPropertyChanged("SelectedKeyLockType");

            MenuCommand = new Command(MenuAction);
        }

        public string NavigationBarTitle 
        { get {
                return Galrinor.Shared.Resx.AppResources.KeyLockSettingPage_Title;
            } }

        public List<KeyLockTypeViewModel> SelectedKeyLockTypes
        { get; private set; }

        public KeyLockTypeViewModel SelectedKeyLockType {
            get { return _selectedKeyLockType; }
            set
            {
                // A null arriving while a choice exists is ignored and the current choice stays; a
                // null with nothing selected stores Off instead.
                if (_selectedKeyLockType != null && value == null)
                    return;
                else if (value == null)
                {
                    _selectedKeyLockType = value;
                    Galrinor.Shared.Data.Local.Settings.KeyLockType = KeyLockType.Off;
                }
                else
                {
                    _selectedKeyLockType = value;
                    Galrinor.Shared.Data.Local.Settings.KeyLockType = value.LockType;
                }
                OnPropertyChanged("SelectedKeyLockType");
            }
        }

        public Picker PkrKeyLockType { get; set; }
        public System.Windows.Input.ICommand MenuCommand { get; set; }
        public void MenuAction(object key)
        {
            // The key is matched as text, so both the string "1" and the integer 1 select the
            // focus case.
            string key1 = key.ToString();
            switch (key1)
            {
                case "1":
                    PkrKeyLockType.Focus();
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Pairs a lock type with its display text for the picker list.
    /// </summary>
    public class KeyLockTypeViewModel : ViewModelBase
    {
        public KeyLockType LockType { get; set; }
        public string Name { get; set; }
    }
}
