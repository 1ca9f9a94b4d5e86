/*
 * Downloads the terms page as HTML and shows it in a web view. The constructor configures the back
 * button and view model from the initialization flag. InitAsync must run after construction, since
 * it uses the web view created by InitializeComponent, and it reports whether loading succeeded.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Galrinor.Controls;
using Galrinor.Screens;
using Microsoft.Maui.Controls.Internals;

namespace Galrinor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsView : ContentViewBase
    {
        public TermsView(bool isAppInitialize)
        {
            InitializeComponent();
            // During app initialization the back button is hidden.
            navigationbar.BackIsVisible = !isAppInitialize;
            BindingContext = new TermsPageViewModel(isAppInitialize);
        }

        public async Task<bool> InitAsync()
        {
            using(var cli = new HttpClient())
            {
                var ret = await cli.GetAsync(AppConfiguration.GetPageUri(AppResources.TermsPage_Uri)).ConfigureAwait(false);
                // The body is read before the status check, so it is downloaded even for failed
                // responses.
                var contents = await ret.Content.ReadAsStringAsync().ConfigureAwait(false);

                // Any status other than 200 OK, such as 404 or 204, returns false and leaves the
                // web view unchanged.
                if(ret.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    return false;
                }
                else
                {
                    // ConfigureAwait(false) means this may run off the UI thread, so the source is set on the main thread.
                    Application.Current.Dispatcher.Dispatch(() => webView.Source = new HtmlWebViewSource(){ Html = contents });
                    // True is returned once the update is queued, possibly before the web view
                    // shows the new source.
                    return true;
                }
            }
        }
    }
}
