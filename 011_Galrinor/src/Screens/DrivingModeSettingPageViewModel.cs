/*
 * View model for a settings page with one toggle, VisibleInTalking, which is stored inverted in
 * Settings.DrivingModeEnableInTalking. The constructor loads the stored flag, and MenuAction flips
 * the toggle for key "1"; each change writes back to Settings and notifies the view.
 */
namespace Galrinor.Screens
{
    #region inline usings
    using Microsoft.Maui.Controls;
    using Galrinor.Shared;
    using Galrinor.Shared.Data.Local;
    using Galrinor.Shared.Resx;
    #endregion

    public class DrivingModeSettingPageViewModel : ViewModelBase
    {
        #region member variables
        bool _visibleInTalking;
        #endregion

        #region constructors
        public DrivingModeSettingPageViewModel()
            : base()
        {
            // Going through the setter writes the same inverted value back to Settings and raises
            // PropertyChanged once.
            this.VisibleInTalking = !Settings.DrivingModeEnableInTalking;
            this.MenuCommand = new Command(this.MenuAction);
        }
        #endregion

        #region public properties
        public string NavigationBarTitle
        {
            get
            {
                return AppResources.DrivingMode_Setting_Title;
            }
        }
        // View表示
        public bool VisibleInTalking
        {
            get
            {
                return this._visibleInTalking;
            }
            set
            {
                this._visibleInTalking = value;
                // Saved negated, so showing true stores false.
                Settings.DrivingModeEnableInTalking = !value;
                this.OnPropertyChanged(nameof(VisibleInTalking));
            }
        }
        public System.Windows.Input.ICommand MenuCommand { get; set; }
        #endregion

        #region public method
        public void MenuAction(object key)
        {
            // Only key "1" acts; any other key is ignored.
            switch (key.ToString())
            {
                case "1":
                    this.VisibleInTalking = !this.VisibleInTalking;
                    break;

                default:
                    break;
            }
        }
        #endregion
    }
}
