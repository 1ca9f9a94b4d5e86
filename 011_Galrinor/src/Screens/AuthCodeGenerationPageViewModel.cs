/*
 * Gets an authentication code for the device's last known position and shows it with its
 * expiration. GenerateCommand runs GenerateAsync, which calls the account API on a pool thread and
 * formats the expiry. On any failure it logs the exception, clears both values and shows a toast.
 * Because the setters raise nothing, the change events for both properties are raised once at the
 * end on either path.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Screens
{
    public class AuthCodeGenerationPageViewModel : ViewModelBase
    {
        public AuthCodeGenerationPageViewModel()
        {
            // Exceptions cannot escape this async lambda, because GenerateAsync catches everything
            // itself.
            GenerateCommand = new Command(async () => await GenerateAsync());
        }

        public string NavigationBarTitle => AppResources.AuthCodeGenerationPage_Title;

        public ICommand GenerateCommand { get; }

        public string AuthCode { get; private set; }

        public string Expiration { get; private set; }

        /// <summary>
        /// Asks the account API for a code at the device's last known position (0, 0 when there
        /// is none); a refusal shows the error toast.
        /// </summary>
        public async Task GenerateAsync()
        {
            try
            {
                var location = await Plugin.XamarinUtil.Geolocation.GetLastKnownLocationAsync();
                // GenerateAuthCode is synchronous, so Task.Run runs it on a pool thread and the
                // awaiting thread is not held.
                var response = await Task.Run(() => Global.McAccount.GenerateAuthCode(location?.Latitude ?? 0, location?.Longitude ?? 0));
                AuthCode = response.AuthCode;
                // The format gives year/month/day and a 24-hour time, with no seconds.
                Expiration = response.Expiration.ToString("yyyy/MM/dd HH:mm");
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "AuthCodeGenerationPageViewModel.GenerateAsync() Failed.", ex);
                AuthCode = null;
                Expiration = null;
                // The second argument is true only for the phone layout.
                DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.AuthCodeGenerationPage_Error, ViewSettings.Layout == GalrinorViewLayouts.Phone);
            }
            // These are raised after the try block, so that both success and failure update the
            // bound text.
            OnPropertyChanged(nameof(AuthCode));
            OnPropertyChanged(nameof(Expiration));
        }
    }
}
