/*
 * Code-behind for a settings page that hands its interval picker to the view model and returns
 * focus to the interval button when the picker loses focus or gets an up or down key.
 */
using Microsoft.Maui.Controls;
using Galrinor.Shared;

namespace Galrinor.Screens
{
    public partial class MLocaSettingPage : ContentPageBase, IFocusController, IKeyEventHandler
    {
        public MLocaSettingPage()
        {
            InitializeComponent();
            BindingContext = new MLocaSettingPageViewModel();
            // This must follow the BindingContext assignment, because ViewModel casts
            // BindingContext and would be null before it.
            ViewModel.PkrIntervalTimer = this.pkrIntervalTimer;
            this.pkrIntervalTimer.Unfocused += PkrIntervalTimer_Unfocused;
        }
        public MLocaSettingPageViewModel ViewModel => BindingContext as MLocaSettingPageViewModel;

        public View[] GetFocasables()
        {
            // Only the two buttons are returned; the picker is left out.
            return [btnMlocaEnable, btnIntervalTimer];
        }

        private void PkrIntervalTimer_Unfocused(object sender, FocusEventArgs e)
        {
            this.btnIntervalTimer.Focus();
        }

        public bool OnKeyEvent(string keyEvent)
        {

            // Up and down act the same. The method returns true only when the picker held focus,
            // and false in any other case.
            switch (keyEvent)
            {
                case "UpKeyDown":
                    if (pkrIntervalTimer.IsFocused == true)
                    {
                        this.btnIntervalTimer.Focus();
                        return true;
                    }
                    break;
                case "DownKeyDown":
                    if (pkrIntervalTimer.IsFocused == true)
                    {
                        this.btnIntervalTimer.Focus();
                        return true;
                    }
                    break;
            }
            return false;
        }
    }
}
