using System.Windows.Input;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Galrinor.Shared.ViewHelpers;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Screens
{
    /// <summary>
    /// The terms of use. During first-time setup the Agree button leads on to the personal
    /// information page, whose own Agree stores the consent and opens the licence screen;
    /// otherwise the page is read-only.
    /// </summary>
    public class TermsPageViewModel : ViewModelBase
    {
        public TermsPageViewModel(bool isAppInitialize)
        {
            IsVisibleAgreeButton = isAppInitialize;
            AgreeCommand = new Command(() =>
            {
                Application.Current.Dispatcher.Dispatch(async () =>
                {
                    try
                    {
                        var page = new AboutPersonalInfoPage(true);
                        await page.InitAsync();
                        await Application.Current.MainPage.Navigation.SafePushModalAsync(page, true);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", "TermsPageViewModel.AgreeCommand SafePushModalAsync Failed.", ex);
                    }
                });
            });
        }

        public string NavigationBarTitle => AppResources.TermsPage_Title;

        public string TermsUri => AppConfiguration.GetPageUri(AppResources.TermsPage_Uri);

        public bool IsVisibleAgreeButton { get; }

        public ICommand AgreeCommand { get; }
    }
}
