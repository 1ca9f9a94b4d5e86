/*
 * Downloads a privacy-policy HTML page and shows it in the page's web view. The constructor only
 * binds the view model; the caller must await InitAsync separately to load content.
 */
using System.Threading.Tasks;
using Galrinor.Shared;

namespace Galrinor.Screens
{
	/// <summary>
	/// 個人情報保護方針の表示画面
	/// </summary>
	public partial class AboutPersonalInfoPage : ContentPageBase
    {
        /// <summary>
        /// AboutPersonalInfoPage constructor
        /// </summary>
        public AboutPersonalInfoPage(bool isAppInitialize)
        {
            InitializeComponent();

            BindingContext = new AboutPersonalInfoPageViewModel(isAppInitialize);
        }

        /// <summary>
        /// Returns false for any status other than 200 OK, leaving the web view unchanged;
        /// exceptions from GetAsync propagate to the caller.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            using (var cli = new System.Net.Http.HttpClient())
            {
                System.Net.Http.HttpResponseMessage ret = await cli.GetAsync(AppConfiguration.GetPageUri(Shared.Resx.AppResources.PersonalInfo_Handle_Page_Uri)).ConfigureAwait(false);
                string contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (ret.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false;
                }

                // ConfigureAwait(false) may resume on a worker thread, so the web view is set on
                // the main thread.
                await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
                {
                    webView.Source = new Microsoft.Maui.Controls.HtmlWebViewSource { Html = contents };
                }).ConfigureAwait(false);

                return true;
            }
        }
    }
}
