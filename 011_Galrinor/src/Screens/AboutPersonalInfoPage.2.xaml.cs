/*
 * Backs the personal-info consent screen, whose agree button appears only when the constructor
 * flag is true. The command saves agreement in Settings and then opens the license page through
 * App. A private flag stops re-entry during that call and is cleared in a finally block.
 */
using System.Windows.Input;

using Microsoft.Maui.Controls.Xaml;

using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;

namespace Galrinor.Screens
{
    public class AboutPersonalInfoPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set while the agree action runs; the execute body checks it itself, so a second tap
        /// during the call returns at once.
        /// </summary>
        bool _pageShowBlocking = false;



        public AboutPersonalInfoPageViewModel(bool isAppInitialize)
        {
            SetupCommands();
            IsVisibleAgreeButton = isAppInitialize;
        }


        public string NavigationBarTitle => AppResources.PersonalInfo_Handle_Page_Title;
        public string AgreeButtonText => AppResources.Agree_PersonalInfo_Handle_Btn_1 + Environment.NewLine + AppResources.Agree_PersonalInfo_Handle_Btn_2;
        public bool IsVisibleAgreeButton { get; private set; }



        public ICommand AgreeCommand { get; private set; } = default!;


        void SetupCommands()
        {
            AgreeCommand = new Command(
                execute: () =>
                {
                    if (_pageShowBlocking)
                    {
                        return;
                    }

                    _pageShowBlocking = true;

                    // Saved before the page opens, so the agreement stays recorded even if
                    // App.ShowLicensePage throws.
                    Settings.IsTermsAgreed = true;

                    ShowLicensePage(
                        done: () => _pageShowBlocking = false
                    );
                },
                canExecute: () => _pageShowBlocking == false
            );

        }


        /// <summary>
        /// done runs in finally, so the guard resets whether the call returns or throws; any
        /// exception still propagates afterwards.
        /// </summary>
        void ShowLicensePage(Action done)
        {
            try
            {
                App.ShowLicensePage();
            }
            finally
            {
                done();
            }
        }
    }
}
