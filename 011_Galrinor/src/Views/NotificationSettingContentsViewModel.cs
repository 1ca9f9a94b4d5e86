/*
 * Backs a missed-call notification settings screen. The constructor loads the stored sound,
 * vibration, call-back and alert-length values from Settings into bindable properties and builds
 * the alert-length choices for a picker. MenuAction lets numbered menu keys flip the switches or
 * focus the picker, which the view must first assign to PkrMissedCallAlertTimer. Regist writes the
 * edited values back to Settings and, only when something differed, broadcasts a
 * NotificationSettingUpdate message through MessagingCenter.
 */
namespace Galrinor.Views
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Microsoft.Maui.Controls;
    using Plugin.XamarinUtil.Logging;
    using Galrinor.Shared;
    using Galrinor.Shared.Data.Local;
    using Galrinor.Shared.Resx;

    public class NotificationSettingContentsViewModel : ViewModelBase
    {
        public NotificationSettingContentsViewModel()
        {
            this.SelectedTimerSettings = new List<TimerSettingViewModel>();

            // The choices are built in a fixed order. The two end options use their own resource
            // texts, and the rest join a number with the shared unit text, so Timer.Ten shows "10
            // " followed by that unit.
            this.SelectedTimerSettings.Add(new TimerSettingViewModel { Timer = Timer.None, Name = AppResources.NotificationSetting_NotifyLengthZero});
            this.SelectedTimerSettings.Add(new TimerSettingViewModel { Timer = Timer.One, Name = $"{1} {AppResources.NotificationSetting_NotifyLengthUnit}" });
            this.SelectedTimerSettings.Add(new TimerSettingViewModel { Timer = Timer.Five, Name = $"{5} {AppResources.NotificationSetting_NotifyLengthUnit}" });
            this.SelectedTimerSettings.Add(new TimerSettingViewModel { Timer = Timer.Ten, Name = $"{10} {AppResources.NotificationSetting_NotifyLengthUnit}" });
            this.SelectedTimerSettings.Add(new TimerSettingViewModel { Timer = Timer.Thirty, Name = $"{30} {AppResources.NotificationSetting_NotifyLengthUnit}" });
            this.SelectedTimerSettings.Add(new TimerSettingViewModel { Timer = Timer.Sixty, Name = $"{60} {AppResources.NotificationSetting_NotifyLengthUnit}" });

            this.SelectedTimerSettings.Add(new TimerSettingViewModel { Timer = Timer.Continuous, Name = AppResources.NotificationSetting_NotifyLengthContinuous });
            // Each option's enum value is matched as an int against the stored length. If no
            // option matches, FirstOrDefault gives null and nothing is preselected.
            this.SelectedTimerSetting = this.SelectedTimerSettings.FirstOrDefault(p => (int)p.Timer == Settings.NotificationMissedCallLength);

            this.UseMissedCallSound = Settings.NotificationMissedCallSoundEnable;
            this.UseMissedCallVivration = Settings.NotificationMissedCallVivlationEnable;
            this.UseMissedCallBack = Settings.NotificationMissedCallBackEnable;

            this.MenuCommand = new Command(this.MenuAction);
        }

        /// <summary>
        /// The list is filled once in the constructor, and its setter is private, so no change
        /// notification is needed for it.
        /// </summary>
        public List<TimerSettingViewModel> SelectedTimerSettings { get; private set; }

        private TimerSettingViewModel _selectedTimerSetting;
        public TimerSettingViewModel SelectedTimerSetting
        {
            get { return this._selectedTimerSetting; }
            set
            {
                this._selectedTimerSetting = value;
            }
        }

        private bool _useMissedCallSound;
        public bool UseMissedCallSound
        {
            get { return this._useMissedCallSound; }
            set
            {
                this._useMissedCallSound = value;
                this.OnPropertyChanged(nameof(this.UseMissedCallSound));
            }
        }

        private bool _useMissedCallVivration;
        public bool UseMissedCallVivration
        {
            get { return this._useMissedCallVivration; }
            set
            {
                this._useMissedCallVivration = value;
                this.OnPropertyChanged(nameof(this.UseMissedCallVivration));
            }
        }

        private bool _useMissedCallBack;
        public bool UseMissedCallBack
        {
            get { return this._useMissedCallBack; }
            set
            {
                this._useMissedCallBack = value;
                this.OnPropertyChanged(nameof(this.UseMissedCallBack));
            }
        }

        public Picker PkrMissedCallAlertTimer { get; set; }
        public ICommand MenuCommand { get; set; }

        /// <summary>
        /// Returns true whenever it completes, whether or not anything changed or the message
        /// failed to send.
        /// </summary>
        public async Task<bool> Regist()
        {
            bool isChangeNotificationSetting = false;

            // The change flag is set inside the background lambda through a captured variable and
            // is only read after the await.
            await Task.Run(() =>
            {
                // Any one of the four values differing from its stored value is enough to mark a
                // change. For example, only switching vibration off still sets the flag.
                if (Settings.NotificationMissedCallSoundEnable != this.UseMissedCallSound
                    || Settings.NotificationMissedCallVivlationEnable != this.UseMissedCallVivration
                    || Settings.NotificationMissedCallBackEnable != this.UseMissedCallBack
                    || Settings.NotificationMissedCallLength != (int)this._selectedTimerSetting.Timer)
                {
                    isChangeNotificationSetting = true;
                }

                // All four values are written back every time, even when none of them changed.
                Settings.NotificationMissedCallSoundEnable = this.UseMissedCallSound;
                Settings.NotificationMissedCallVivlationEnable = this.UseMissedCallVivration;
                Settings.NotificationMissedCallBackEnable = this.UseMissedCallBack;
                Settings.NotificationMissedCallLength = (int)this._selectedTimerSetting.Timer;
            });

            // メッセージを送る
            if (isChangeNotificationSetting)
            {
                // A failure to send the update message is logged and swallowed, so the settings
                // already saved stay saved.
                try
                {
                    MessagingCenter.Send(this, "NotificationSettingUpdate");
                }
                catch (System.Exception ex)
                {
                    EventLogger.LogError("iMESH", "MessagingCenter.Send(NotificationSettingUpdate) Failed.", ex);
                }
            }
            return true;
        }

        /// <summary>
        /// The key is compared by its ToString text, so both "2" and the number 2 match. Keys other
        /// than "2" to "5" do nothing. Each toggle goes through its property setter, which raises
        /// the change notification.
        /// </summary>
        public void MenuAction(object key)
        {
            switch (key.ToString())
            {
                case "2":
                    this.UseMissedCallSound = !this.UseMissedCallSound;
                    break;
                case "3":
                    this.UseMissedCallVivration = !this.UseMissedCallVivration;
                    break;
                case "4":
                    this.UseMissedCallBack = !this.UseMissedCallBack;
                    break;
                case "5":
                    // Needs PkrMissedCallAlertTimer to have been set by the view before key "5"
                    // arrives.
                    this.PkrMissedCallAlertTimer.Focus();
                    break;
            }
        }
    }

    /// <summary>
    /// Pairs a Timer value with the text the picker shows for it. Regist saves the Timer as an int
    /// to Settings.NotificationMissedCallLength, and the constructor matches it back the same way.
    /// </summary>
    public class TimerSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// 秒を示すTimerオブジェクト
        /// </summary>
        public Timer Timer { get; set; }

        /// <summary>
        /// ピッカーに表示されるタイマー名
        /// </summary>
        public string Name { get; set; }

    }
}
