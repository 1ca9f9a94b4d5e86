/*
 * View model for a monitoring settings screen. It builds fixed option lists for the monitoring
 * mode and the monitoring duration, and preselects the entries whose numeric values equal those
 * stored in Settings. Regist writes the current selections back as integers. MenuCommand routes a
 * key to focusing one of two pickers, which the view must assign first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Views
{
    public class MonitoringSettingContentsViewModel : Shared.ViewModelBase
    {
        #region Member
        /// <summary>
        /// Backing fields for the selections. They stay null when a stored setting matches no
        /// option, because the constructor uses FirstOrDefault.
        /// </summary>
        MonitoringSecViewModel _selectedMonitoringSec;
        MonitoringModeViewModel _selectedMonitoringMode;
        #endregion

        #region Constructor
        public MonitoringSettingContentsViewModel()
        {
            SelectedMonitoringModes = new List<MonitoringModeViewModel>();
            SelectedMonitoringModes.Add(new MonitoringModeViewModel { Mode = MonitoringModeViewModel.Modes.Voice, Name = Shared.Resx.AppResources.MonitoringSetting_MonitorModeVoice });
            SelectedMonitoringModes.Add(new MonitoringModeViewModel { Mode = MonitoringModeViewModel.Modes.VoiceAndPtt, Name = Shared.Resx.AppResources.MonitoringSetting_MonitorModeVoiceAndPtt });

            SelectedMonitoringSecs = new List<MonitoringSecViewModel>();
            // Each label is the number plus the localized unit, joined by a space, e.g. "30 "
            // followed by the unit text.
            SelectedMonitoringSecs.Add(new MonitoringSecViewModel { Sec = MonitoringSecViewModel.Secs.Sec10, Name = String.Format("{0} {1}", 10, Shared.Resx.AppResources.MonitoringSetting_MonitorSecUnit) });
            SelectedMonitoringSecs.Add(new MonitoringSecViewModel { Sec = MonitoringSecViewModel.Secs.Sec30, Name = String.Format("{0} {1}", 30, Shared.Resx.AppResources.MonitoringSetting_MonitorSecUnit) });
            SelectedMonitoringSecs.Add(new MonitoringSecViewModel { Sec = MonitoringSecViewModel.Secs.Sec60, Name = String.Format("{0} {1}", 60, Shared.Resx.AppResources.MonitoringSetting_MonitorSecUnit) });
            SelectedMonitoringSecs.Add(new MonitoringSecViewModel { Sec = MonitoringSecViewModel.Secs.Sec120, Name = String.Format("{0} {1}", 120, Shared.Resx.AppResources.MonitoringSetting_MonitorSecUnit) });
            SelectedMonitoringSecs.Add(new MonitoringSecViewModel { Sec = MonitoringSecViewModel.Secs.Sec180, Name = String.Format("{0} {1}", 180, Shared.Resx.AppResources.MonitoringSetting_MonitorSecUnit) });

            // The enum is cast to int and compared with the stored integer, e.g. stored 1 selects
            // the VoiceAndPtt entry.
            SelectedMonitoringMode = SelectedMonitoringModes.FirstOrDefault(p => (int)p.Mode == Settings.MonitoringMode);
            // A stored value outside 10, 30, 60, 120 or 180 (say 45) matches no entry and leaves
            // the selection null.
            SelectedMonitoringSec = SelectedMonitoringSecs.FirstOrDefault(p => (int)p.Sec == Settings.MonitoringSec);

            // MenuAction runs with the command parameter as its key.
            MenuCommand = new Microsoft.Maui.Controls.Command(MenuAction);
        }
        #endregion

        #region Property

        /// <summary>
        /// 選択された録音モード
        /// </summary>
        public List<MonitoringModeViewModel> SelectedMonitoringModes { get; private set; }

        /// <summary>
        /// 録音モード
        /// </summary>
        public MonitoringModeViewModel SelectedMonitoringMode
        {
            get { return _selectedMonitoringMode; }
            set { _selectedMonitoringMode = value; }
        }

        /// <summary>
        /// 選択された録音秒数
        /// </summary>
        public List<MonitoringSecViewModel> SelectedMonitoringSecs { get; private set; }

        /// <summary>
        /// 録音秒数
        /// </summary>
        public MonitoringSecViewModel SelectedMonitoringSec
        {
            get { return _selectedMonitoringSec; }
            set { _selectedMonitoringSec = value; }
        }

        /// <summary>
        /// Assigned from outside. MenuAction calls Focus on these, so both must be set before the
        /// command runs.
        /// </summary>
        public Microsoft.Maui.Controls.Picker PkrMonitorMode { get; set; }

        public Microsoft.Maui.Controls.Picker PkrMonitorTime { get; set; }

        public System.Windows.Input.ICommand MenuCommand { get; set; }
        #endregion

        #region Method

        /// <summary>
        /// 登録
        /// </summary>
        public async Task<bool> Regist()
        {
            await Task.Run(() =>
            {
                // Both writes run on a thread-pool task. The enum value is persisted as its
                // integer, e.g. Sec120 becomes 120.
                Settings.MonitoringSec = (int)_selectedMonitoringSec.Sec;
                Settings.MonitoringMode = (int)_selectedMonitoringMode.Mode;
            });
            // The result is true whenever the writes complete; nothing in this method returns
            // false.
            return true;
        }

        public void MenuAction(object key)
        {
            // The key is compared as text: "1" focuses the mode picker, "2" the duration picker,
            // and any other key does nothing.
            switch (key.ToString())
            {
                default:
                    break;
                case "1":
                    PkrMonitorMode.Focus();
                    break;
                case "2":
                    PkrMonitorTime.Focus();
                    break;
            }
        }
        #endregion
    }

    /// <summary>
    /// A selectable monitoring mode paired with its localized display name.
    /// </summary>
    public class MonitoringModeViewModel : Shared.ViewModelBase
    {
        /// <summary>
        /// 点呼録音モード
        /// </summary>
        public enum Modes
        {
            /// <summary>
            /// These integer values are what Settings.MonitoringMode stores and what the
            /// constructor matches against.
            /// </summary>
            Voice = 0,
            VoiceAndPtt = 1
        }

        public Modes Mode { get; set; }
        public String Name { get; set; }
    }

    /// <summary>
    /// 点呼録音秒数
    /// </summary>
    public class MonitoringSecViewModel : Shared.ViewModelBase
    {
        /// <summary>
        /// 点呼録音単位
        /// </summary>
        public enum Secs
        {
            /// <summary>
            /// Each member's value equals its number of seconds, so an int cast yields the duration
            /// directly.
            /// </summary>
            Sec10 = 10,
            Sec30 = 30,
            Sec60 = 60,
            Sec120 = 120,
            Sec180 = 180
        }

        public Secs Sec { get; set; }
        public String Name { get; set; }
    }
}
