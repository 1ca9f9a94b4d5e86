/*
 * Builds the option lists for the PTT button settings page, picks the current choices from stored
 * Settings, and writes them back in SaveSettings. It also keeps an editable list of Bluetooth SPP
 * device configurations. The ADD menu command starts a sequence on the UI dispatcher that waits
 * for a device, then a press command, then a release command. At each stage it shows a dialog with
 * a Cancel button, and at the end it adds or updates a row. The token sources and the isCanceled
 * and isAddDeviceProc flags are shared by that sequence, the dialogs and OnDisappearing. Hardware
 * keys move a highlight through the rows, switch a row into delete mode, and delete the row or
 * open its picker. OnAppearing stops the SPP connector and OnDisappearing starts it again after a
 * second, both only when SPP is supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using Plugin.XamarinUtil.Logging;
using System.Collections.ObjectModel;
using Galrinor.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Resx;

namespace Galrinor.Views
{
    /// <summary>
    /// View model for the whole page. OnKeyEvent is its IKeyEventHandler entry point. The view must
    /// assign PkrHeadsethook, PkrChattering and PkrKeyUpChattering before MenuCommand keys "1" to
    /// "3" are used, because the command calls Focus on them directly.
    /// </summary>
    public class PttButtonSettingContetnViewModel : ViewModelBase, IDisposable, IKeyEventHandler
    {
        #region Contructor

        /// <summary>
        /// constructor
        /// </summary>
        public PttButtonSettingContetnViewModel()
        {
            // Picker order follows this list's order: Off, Legacy only in the handy layout, then
            // General and Headset.
            SettingViewModels = new List<SettingViewModel>();
            SettingViewModels.Add(new SettingViewModel()
            {
                Type = PttHeadsetUtility.PttTypes.Off,
                Name = AppResources.PttButton_Setting_Selection_New_Off
            });
            if (IsHandyLayout)
            {
                SettingViewModels.Add(new SettingViewModel()
                {
                    Type = PttHeadsetUtility.PttTypes.Legacy,
                    Name = AppResources.PttButton_Setting_Selection_New_Lagacy
                });
            }
            SettingViewModels.Add(new SettingViewModel()
            {
                Type = PttHeadsetUtility.PttTypes.General,
                Name = AppResources.PttButton_Setting_Selection_New_General
            });
            SettingViewModels.Add(new SettingViewModel()
            {
                Type = PttHeadsetUtility.PttTypes.Headset,
                Name = AppResources.PttButton_Setting_Selection_New_Headset
            });
            // Mode choices for SPP rows. The handy layout gets the short labels. Every row shares
            // this one list as its Settings.
            SppSettingViewModels = new List<SppSettingViewModel>();
            SppSettingViewModels.Add(new SppSettingViewModel()
            {
                Cd = PttSettings.Off,
                Name = IsHandyLayout ? AppResources.PttButton_Setting_Selection_Off_short : AppResources.PttButton_Setting_Selection_Off
            });
            SppSettingViewModels.Add(new SppSettingViewModel()
            {
                Cd = PttSettings.HoldToTalk,
                Name = IsHandyLayout ? AppResources.PttButton_Setting_Selection_HoldToTalk_short : AppResources.PttButton_Setting_Selection_HoldToTalk
            });
            SppSettingViewModels.Add(new SppSettingViewModel()
            {
                Cd = PttSettings.Toggle,
                Name = IsHandyLayout ? AppResources.PttButton_Setting_Selection_Toggle_short : AppResources.PttButton_Setting_Selection_Toggle
            });
            // The integer value of each mode is what SaveSettings stores in Settings.PttDelaymsec,
            // and what the constructor matches that stored value against.
            ChatteringSettingViewModels = new List<ChatteringSettingViewModel>();
            ChatteringSettingViewModels.Add(new ChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.ChatteringModes.Off,
                Name = AppResources.PttButton_Setting_Selection_Chattering_Off
            });
            ChatteringSettingViewModels.Add(new ChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.ChatteringModes.Low,
                Name = AppResources.PttButton_Setting_Selection_Chattering_Low
            });
            ChatteringSettingViewModels.Add(new ChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.ChatteringModes.Middle,
                Name = AppResources.PttButton_Setting_Selection_Chattering_Middle
            });
            ChatteringSettingViewModels.Add(new ChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.ChatteringModes.High,
                Name = AppResources.PttButton_Setting_Selection_Chattering_High
            });
            // The release-delay list has five modes, one more than the press list (VeryHigh). Each
            // is stored and matched by its integer value in the same way.
            KeyUpChatteringSettingViewModels = new List<KeyUpChatteringSettingViewModel>();
            KeyUpChatteringSettingViewModels.Add(new KeyUpChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.KeyUpChatteringModes.Off,
                Name = AppResources.PttButton_Setting_Selection_KeyUpChattering_Off
            });
            KeyUpChatteringSettingViewModels.Add(new KeyUpChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.KeyUpChatteringModes.Low,
                Name = AppResources.PttButton_Setting_Selection_KeyUpChattering_Low
            });
            KeyUpChatteringSettingViewModels.Add(new KeyUpChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.KeyUpChatteringModes.Middle,
                Name = AppResources.PttButton_Setting_Selection_KeyUpChattering_Middle
            });
            KeyUpChatteringSettingViewModels.Add(new KeyUpChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.KeyUpChatteringModes.High,
                Name = AppResources.PttButton_Setting_Selection_KeyUpChattering_High
            });
            KeyUpChatteringSettingViewModels.Add(new KeyUpChatteringSettingViewModel()
            {
                Modes = PttHeadsetUtility.KeyUpChatteringModes.VeryHigh,
                Name = AppResources.PttButton_Setting_Selection_KeyUpChattering_VeryHigh
            });

            // Yields null when the stored PttType has no entry in the list. For example, a stored
            // Legacy type has no match when the layout is not handy, because Legacy is only added
            // in that layout.
            _selectedHeadsethookSetting = SettingViewModels.FirstOrDefault(p => p.Type == Settings.PttType);
            try
            {
                // The stored delay is compared as the enum's integer value; a value matching no
                // mode falls back to Off here, because FirstOrDefault does not throw.
                _selectedChatteringSetting = ChatteringSettingViewModels.FirstOrDefault(p => (int)p.Modes == Settings.PttDelaymsec)
                    ?? ChatteringSettingViewModels.FirstOrDefault(p => p.Modes == PttHeadsetUtility.ChatteringModes.Off);
            }
            catch
            {
                // Reached only if reading the stored setting throws; the selection then also lands
                // on Off.
                _selectedChatteringSetting = ChatteringSettingViewModels.FirstOrDefault(p => p.Modes == PttHeadsetUtility.ChatteringModes.Off);
            }
            try
            {
                // Same rule as the press delay: an unmatched stored release delay falls back
                // to Off.
                _selectedKeyUpChatteringSetting = KeyUpChatteringSettingViewModels.FirstOrDefault(p => (int)p.Modes == Settings.PttUpDelaymsec)
                    ?? KeyUpChatteringSettingViewModels.FirstOrDefault(p => p.Modes == PttHeadsetUtility.KeyUpChatteringModes.Off);
            }
            catch
            {
                _selectedKeyUpChatteringSetting = KeyUpChatteringSettingViewModels.FirstOrDefault(p => p.Modes == PttHeadsetUtility.KeyUpChatteringModes.Off);
            }
            // Wraps each stored SPP config in a row. Setting is the mode entry whose Cd equals the
            // config's Mode, or null if none matches. DeleteSppSetting is handed in so that each
            // row can remove itself by device name.
            SppConfigs = new ObservableCollection<SppConfigViewModel>();
            foreach (var setting in Settings.BluetoothSppConfigs)
            {
                SppConfigs.Add(new SppConfigViewModel(DeleteSppSetting)
                {
                    Config = setting,
                    Setting = SppSettingViewModels.FirstOrDefault(p => p.Cd == setting.Mode),
                    Settings = SppSettingViewModels
                });
            }

            // MenuCommand stays null until this runs.
            SetupCommands();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Observable, so rows added by the add sequence or removed by DeleteSppSetting show up in
        /// the view. The add sequence also reads the device names from here.
        /// </summary>
        public ObservableCollection<SppConfigViewModel> SppConfigs { get; private set; }
        public Picker PkrHeadsethook { get; set; }
        public Picker PkrChattering { get; set; }
        public Picker PkrKeyUpChattering { get; set; }

        private SppConfigViewModel _selectedItem = null;
        /// <summary>
        /// Highlighted SPP row, driven by the Up and Down keys. The setter restores the previous
        /// row's two backgrounds to the default colour and clears its delete mode. It then
        /// highlights the new row's first background, and ChangeDelMode later moves that highlight
        /// to the second. Assigning the current value does nothing and raises no notification.
        /// </summary>
        public SppConfigViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem != value)
                {
                    if (_selectedItem != null)
                    {
                        _selectedItem.BackgroundColor1 = (Color)global::Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_Default"];
                        _selectedItem.BackgroundColor2 = (Color)global::Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_Default"];
                        _selectedItem.DelMode = false;
                    }
                    _selectedItem = value;
                    if (value != null)
                    {
                        _selectedItem.BackgroundColor1 = (Color)global::Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_HeighLight"];
                        _selectedItem.BackgroundColor2 = (Color)global::Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_Default"];
                        _selectedItem.DelMode = false;
                    }
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        public ICommand MenuCommand { get; protected set; }

        /// <summary>
        /// Resolved through DependencyService on every read; the result is not cached.
        /// </summary>
        public bool IsSppSupported
        {
            get
            {
                var devInfo = DependencyService.Get<Galrinor.Shared.Devices.IDeviceInfo>(DependencyFetchTarget.GlobalInstance);
                return devInfo.IsSppDeviceSupported;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// One token source for each dialog stage (connecting, press, release). Cancelling a source
        /// closes that stage's dialog. AddSppDeviceProc creates new ones each run, because a
        /// cancelled source cannot be reused.
        /// </summary>
        private CancellationTokenSource ctsConnect = new CancellationTokenSource();
        private CancellationTokenSource ctsPress = new CancellationTokenSource();
        private CancellationTokenSource ctsRelease = new CancellationTokenSource();
        /// <summary>
        /// isCanceled is set by CancelAddSppDevice and checked by the add sequence after each wait.
        /// isAddDeviceProc keeps "ADD" from starting a second run until CancelAddSppDevice clears
        /// it.
        /// </summary>
        private bool isCanceled = false;
        private bool isAddDeviceProc = false;
        /// <summary>
        /// Stops reading, cancels all three dialog tokens and marks the run as cancelled and
        /// finished. Each step has its own try, so a failure in one still lets the others run.
        /// Besides the user's Cancel and OnDisappearing, the add sequence's finally calls this too,
        /// so it is also the normal end of every run.
        /// </summary>
        private void CancelAddSppDevice()
        {
            try
            {
                if (Global.BTSppConnector != null)
                {
                    Global.BTSppConnector.StopRead();
                }
            }
            catch
            { }
            try
            {
                ctsConnect.Cancel();
            }
            catch
            { }
            try
            {
                ctsPress.Cancel();
            }
            catch
            { }
            try
            {
                ctsRelease.Cancel();
            }
            catch
            { }
            isCanceled = true;
            isAddDeviceProc = false;
        }

        /// <summary>
        /// async void, so callers do not wait for the dialog. When the token is cancelled, the
        /// OperationCanceledException is swallowed and dialogResult stays null, so no cancel action
        /// follows. Only the user's Cancel button leads to CancelAddSppDevice. Other failures are
        /// logged and ignored.
        /// </summary>
        private async void ShowAddDevicePopup(string message, CancellationToken token)
        {
            EntryAlertOKCancelResult dialogResult = null;
            try
            {
                dialogResult = await DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowCancelDialog(message, AppResources.Btn_Cancel, token);
            }
            catch(System.OperationCanceledException)
            { }
            catch ( System.Exception ex)
            {
                EventLogger.LogError("iMESH", "PttButtonSettingContentViewModel.ShowAddDevicePopup() ShowCancelDialog Failed.", ex, false);
                return;
            }
            if (dialogResult != null && dialogResult.PressedButtonType == PressedButton.Cancel)
            {
                CancelAddSppDevice();
            }
        }

        /// <summary>
        /// Runs one add-device attempt. The sequence is: wait for a device name, then its press
        /// command, then its release command, and finally add or update the matching row.
        /// </summary>
        private void AddSppDeviceProc()
        {
            // Fresh sources and a cleared isCanceled come first, so the previous run's
            // cancellation cannot end this one.
            ctsConnect = new CancellationTokenSource();
            ctsPress = new CancellationTokenSource();
            ctsRelease = new CancellationTokenSource();
            isCanceled = false;

            if (Global.BTSppConnector == null) return;
            // The whole sequence runs as an async lambda on the UI dispatcher. Each await yields,
            // so the dialogs dispatched below can appear and react in between.
            global::Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () =>
            {
                try
                {
                    string name = string.Empty;
                    string pressCommand = string.Empty;
                    string releaseCommand = string.Empty;
                    // The connecting dialog is tied to ctsConnect and is dispatched separately, so
                    // this loop does not wait for it.
                    global::Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => ShowAddDevicePopup(AppResources.Msg_Ptt_Connecting, ctsConnect.Token));

                    // Polls StartRead every 100 ms, passing the device names already in the list.
                    // The loop stops on cancel, when more than 5000 ms have passed, or when a name
                    // comes back. After a name it waits 1000 ms more, so a name found at about 300
                    // ms moves on at about 1300 ms.
                    var startTime = DateTime.Now;
                    while (true)
                    {
                        if (isCanceled)
                        {
                            break;
                        }
                        if ((DateTime.Now - startTime).TotalMilliseconds > 5000)
                        {
                            break;
                        }
                        var devices = SppConfigs.Select(c => c.Config.DeviceName).ToList();
                        name = Global.BTSppConnector.StartRead(devices);
                        if (!string.IsNullOrEmpty(name))
                        {
                            await Task.Delay(1000);
                            break;
                        }
                        await Task.Delay(100);
                    }
                    // A user cancel returns silently; the finally block still runs
                    // CancelAddSppDevice.
                    if (isCanceled) return;

                    // Closes the connecting dialog before the toast or the next stage's dialog
                    // appears.
                    ctsConnect.Cancel();
                    // An empty name here means the 5-second wait ran out. The second ShowToast
                    // argument is true only in the phone layout.
                    if (string.IsNullOrEmpty(name))
                    {
                        DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(AppResources.Msg_Ptt_NotfoudSppDevice, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                        return;
                    }
                    global::Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => ShowAddDevicePopup(AppResources.Msg_Ptt_Press, ctsPress.Token));

                    // The user can press Cancel while this is pending, hence the isCanceled check
                    // right after it.
                    pressCommand = await Global.BTSppConnector.GetPressAsync();
                    if (isCanceled) return;
                    ctsPress.Cancel();
                    if (string.IsNullOrEmpty(pressCommand))
                    {
                        DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(AppResources.Msg_Ptt_NotfoudPressCommand, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                        return;
                    }
                    global::Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => ShowAddDevicePopup(AppResources.Msg_Ptt_Release, ctsRelease.Token));

                    // Same pattern as the press stage, using ctsRelease and the release dialog.
                    releaseCommand = await Global.BTSppConnector.GetReleaseAsync();
                    if (isCanceled) return;
                    ctsRelease.Cancel();
                    if (string.IsNullOrEmpty(releaseCommand))
                    {
                        DependencyService.Get<IEntryAlertService>(DependencyFetchTarget.GlobalInstance).ShowToast(AppResources.Msg_Ptt_NotfoudReleaseCommand, ViewSettings.Layout == GalrinorViewLayouts.Phone);
                        return;
                    }

                    // A device already in the list keeps its row and Mode and only gets the new
                    // commands. A new device gets a config and a row whose Setting matches the new
                    // config's Mode.
                    var sameConfig = SppConfigs.Where(p => p.Config.DeviceName == name).FirstOrDefault();
                    if (sameConfig != null)
                    { 
                        sameConfig.Config.PressCommand = pressCommand;
                        sameConfig.Config.ReleaseCommand = releaseCommand;
                    }
                    else
                    {
                        var config = new BluetoothSppConfig(name, pressCommand, releaseCommand);
                        SppConfigs.Add(new SppConfigViewModel(DeleteSppSetting)
                        {
                            Config = config,
                            Setting = SppSettingViewModels.FirstOrDefault(p => p.Cd == config.Mode),
                            Settings = SppSettingViewModels
                        });
                    }
                    // The change stays in memory only; nothing is stored until SaveSettings runs.
                    OnPropertyChanged(nameof(SppConfigs));
                    return;
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", " SPP機器の追加処理中に予期しないエラーが発生しました。", ex, false);
                    return;
                }
                finally
                {
                    CancelAddSppDevice();
                }
            });
        }

        /// <summary>
        /// Keys: "ADD" starts an add run unless one is already running, "1" to "3" focus the
        /// matching picker, and any other key is ignored.
        /// </summary>
        private void SetupCommands()
        {
            MenuCommand = new Command<string>((key) =>
            {
                switch (key)
                {
                    case "ADD":
                        // Set here and cleared only by CancelAddSppDevice.
                        if (isAddDeviceProc) return;
                        isAddDeviceProc = true;
                        AddSppDeviceProc();
                        break;
                    case "1":
                        PkrHeadsethook.Focus();
                        break;
                    case "2":
                        PkrChattering.Focus();
                        break;
                    case "3":
                        PkrKeyUpChattering.Focus();
                        break;
                }
            });
        }

        /// <summary>
        /// Removes the first row whose device name matches; an unknown name changes nothing. Stored
        /// settings change only on SaveSettings.
        /// </summary>
        private async void DeleteSppSetting(string name)
        {
            var sameConfig = SppConfigs.Where(p => p.Config.DeviceName == name).FirstOrDefault();
            if (sameConfig != null)
            {
                SppConfigs.Remove(sameConfig);
                OnPropertyChanged(nameof(SppConfigs));
            }
        }

        /// <summary>
        /// Entering delete mode moves the highlight from BackgroundColor1 to BackgroundColor2, and
        /// leaving moves it back. Asking for the mode the row is already in does nothing.
        /// </summary>
        private void ChangeDelMode(SppConfigViewModel spp, bool mode)
        {
            if (spp.DelMode != mode)
            {
                spp.DelMode = mode;
                if (mode)
                {
                    spp.BackgroundColor1 = (Color)global::Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_Default"];
                    spp.BackgroundColor2 = (Color)global::Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_HeighLight"];
                }
                else
                {
                    spp.BackgroundColor1 = (Color)global::Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_HeighLight"];
                    spp.BackgroundColor2 = (Color)global::Microsoft.Maui.Controls.Application.Current.Resources["BackgroundColor_Default"];
                }
            }
        }
        #endregion

        /// <summary>
        /// Guard flag, so repeated OnAppearing or OnDisappearing calls act only once per show or
        /// hide.
        /// </summary>
        private bool isAppearing = false;
        public void OnAppearing()
        {
            if (isAppearing) return;
            isAppearing = true;

            // Stop is requested through the UI dispatcher; OnDisappearing undoes this with Start.
            if (IsSppSupported)
            {
                global::Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => 
                {
                    if (Global.BTSppConnector != null)
                    {
                        Global.BTSppConnector.Stop();
                    }
                });
            }
        }
        public void OnDisappearing()
        {
            if (!isAppearing) return;
            isAppearing = false;

            // With SPP unsupported, OnAppearing stopped nothing, so there is nothing to restart.
            if (!IsSppSupported) return;
            try
            {
                // Ends any add run still in progress before the connector is restarted.
                CancelAddSppDevice();
            }
            catch { }
            // Start runs 1000 ms later on the dispatcher. Its failures are logged here because the
            // dispatched lambda has no caller to catch them.
            global::Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(async () => 
            {
                await Task.Delay(1000);
                try
                {
                    if (Global.BTSppConnector != null)
                    {
                        Global.BTSppConnector.Start();
                    }
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "IBluetoothSppConnector.Startに失敗しました。", ex, false);
                }
            });
        }

        #region Properties

        public List<SppSettingViewModel> SppSettingViewModels { get; private set; }
        public List<SettingViewModel> SettingViewModels { get; private set; }
        public List<ChatteringSettingViewModel> ChatteringSettingViewModels { get; private set; }
        public List<KeyUpChatteringSettingViewModel> KeyUpChatteringSettingViewModels { get; private set; }
        private SettingViewModel _selectedHeadsethookSetting;
        /// <summary>
        /// The selection properties below have plain setters with no change notification. The
        /// view's pickers write them and SaveSettings reads them.
        /// </summary>
        public SettingViewModel SelectedHeadsethookSetting
        {
            get => _selectedHeadsethookSetting;
            set 
            { 
                _selectedHeadsethookSetting = value;
            }
        }
        private SettingViewModel _selectedMediaPlaySetting;
        public SettingViewModel SelectedMediaPlaySetting
        {
            get => _selectedMediaPlaySetting;
            set
            {
                _selectedMediaPlaySetting = value;
            }
        }
        private ChatteringSettingViewModel _selectedChatteringSetting;
        public ChatteringSettingViewModel SelectedChatteringSetting
        {
            get => _selectedChatteringSetting;
            set
            {
                _selectedChatteringSetting = value;
            }
        }
        private KeyUpChatteringSettingViewModel _selectedKeyUpChatteringSetting;
        public KeyUpChatteringSettingViewModel SelectedKeyUpChatteringSetting
        {
            get => _selectedKeyUpChatteringSetting;
            set
            {
                _selectedKeyUpChatteringSetting = value;
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// The writes run on the thread pool: the PTT type, then both delays as enum integers, then
        /// the SPP list. The serialized JSON is only logged. The method returns true whenever it
        /// finishes; an exception inside the work reaches the caller through the await instead.
        /// </summary>
        public async Task<bool> SaveSettings()
        {
            await Task.Run(() => 
            {
                // [イヤホン系のボタンの種類]を保存.
                Settings.PttType = SelectedHeadsethookSetting.Type;
                // [イヤホン系のボタン押されていると判定する遅延時間の種類]を保存.
                Settings.PttDelaymsec = (int)SelectedChatteringSetting.Modes;
                // [イヤホン系のボタンが押されていないと判定する遅延時間の種類]を保存.
                Settings.PttUpDelaymsec = (int)SelectedKeyUpChatteringSetting.Modes;
                var list = new List<BluetoothSppConfig>();
                foreach (var p in SppConfigs)
                {
                    // Each row's picker choice is copied into its Config.Mode only here, so mode
                    // changes made in the rows take effect only on save.
                    p.Config.Mode = p.Setting.Cd;
                    list.Add(p.Config);
                }
                Settings.BluetoothSppConfigs = list;
                var sppSettings = JsonConvert.SerializeObject(list);
                EventLogger.LogInfo("iMESH", "PttButtonSettingContetnViewModel.SaveSettings() / sppSettings " + sppSettings);
            });
            return true;
        }
        #endregion

        /// <summary>
        /// Returns true when the key was handled. With no SPP rows, every key returns false.
        /// </summary>
        public bool OnKeyEvent(string keyEvent)
        {
            int index = -1;
            if (SppConfigs.Count == 0) return false;
            switch (keyEvent)
            {
                // With no selection, index stays -1, so Down selects row 0. From the last row,
                // Down clears the selection. With 3 rows and row 2 selected, 3 > 3 fails, so the
                // selection becomes null, and the next Down starts again at row 0.
                case "DownKeyDown":
                    {
                        if (SelectedItem != null) index = SppConfigs.IndexOf(SelectedItem);
                        if (SppConfigs.Count > index + 1) 
                            SelectedItem = SppConfigs[index + 1];
                        else
                            SelectedItem = null;
                        return true;
                    }
                // With no selection, index starts at Count, so Up selects the last row: with 3
                // rows, index 3 selects row 2. From row 0, index - 1 is -1, so the selection
                // becomes null.
                case "UpKeyDown":
                    {
                        index = SelectedItem != null ? SppConfigs.IndexOf(SelectedItem) : SppConfigs.Count;
                        if (SppConfigs.Count > index - 1 && index - 1 >= 0) 
                            SelectedItem = SppConfigs[index - 1];
                        else
                            SelectedItem = null;
                        return true;
                    }
                // Left and Right switch delete mode on the selected row. With no selection they
                // fall through to false, leaving the key to other handlers.
                case "LeftKeyDown":
                    {
                        if (SelectedItem != null)
                        {
                            ChangeDelMode(SelectedItem, false);
                            return true;
                        }
                        break;
                    }
                case "RightKeyDown":
                    {
                        if (SelectedItem != null)
                        {
                            ChangeDelMode(SelectedItem, true);
                            return true;
                        }
                        break;
                    }
                // In delete mode, Center runs the row's DeleteCommand, which calls
                // DeleteSppSetting with the row's device name. Otherwise it opens the row's picker
                // if the view has assigned one.
                case "CenterKeyDown":
                    {
                        if (SelectedItem != null)
                        {
                            if (SelectedItem.DelMode)
                            {
                                if (SelectedItem.DeleteCommand.CanExecute(null))
                                {
                                    SelectedItem.DeleteCommand.Execute(null);
                                }
                            }
                            else
                            {
                                if (SelectedItem.SettingPicker != null)
                                {
                                    SelectedItem.SettingPicker.Open();
                                }
                            }
                            return true;
                        }
                        break;
                    }
            }
            return false;
        }
    }

    /// <summary>
    /// Row model for one SPP device. It holds the device's config, the chosen mode, the shared list
    /// of mode choices, and a delete command that calls back into the owning page model. Both
    /// backgrounds are Transparent until SelectedItem assigns them.
    /// </summary>
    public class SppConfigViewModel : ViewModelBase
    {
        private bool _delMode = false;
        private Color _backgroundColor1 = Colors.Transparent;
        private Color _backgroundColor2 = Colors.Transparent;
        private CustomPicker _settingPicker = null;
        public SppConfigViewModel(Action<string> action)
        {
            DeleteAction = action;
            // The command ignores its parameter and reads Config.DeviceName when it runs, so
            // Config must be set before it is executed.
            DeleteCommand = new Command<string>((key) =>
            {
                DeleteAction.Invoke(Config.DeviceName);
            });
        }
        public BluetoothSppConfig Config { get; set; }
        public SppSettingViewModel Setting { get; set; }
        public List<SppSettingViewModel> Settings { get; set; }
        public ICommand DeleteCommand { get; set; }
        private Action<string> DeleteAction { get; set; }

        /// <summary>
        /// These setters notify on every assignment, even when the value is unchanged.
        /// </summary>
        public bool DelMode
        {
            get => _delMode;
            set
            {
                _delMode = value;
                OnPropertyChanged(nameof(DelMode));
            }
        }
        public Color BackgroundColor1
        {
            get => _backgroundColor1;
            set
            {
                _backgroundColor1 = value;
                OnPropertyChanged(nameof(BackgroundColor1));
            }
        }
        public Color BackgroundColor2
        {
            get => _backgroundColor2;
            set
            {
                _backgroundColor2 = value;
                OnPropertyChanged(nameof(BackgroundColor2));
            }
        }
        /// <summary>
        /// Assigned by the view. OnKeyEvent opens it on Center when the row is not in delete mode.
        /// </summary>
        public CustomPicker SettingPicker
        {
            get => _settingPicker;
            set
            {
                _settingPicker = value;
                OnPropertyChanged(nameof(SettingPicker));
            }
        }
    }
}
