using Galrinor.Shared;

namespace Galrinor.Screens
{
    /// <summary>
    /// A web page (e.g. the help) under a navigation bar; the opener sets the title and address
    /// on ViewModel.
    /// </summary>
    public partial class WebViewPage : ContentPageBase
    {
        public WebViewPage()
        {
            InitializeComponent();
            BindingContext = new WebViewPageViewModel();
        }

        public WebViewPageViewModel ViewModel => (WebViewPageViewModel)BindingContext;
    }

    public class WebViewPageViewModel : ViewModelBase
    {
        private string _navigationBarTitle;
        private string _uri;

        public string NavigationBarTitle
        {
            get { return _navigationBarTitle; }
            set
            {
                _navigationBarTitle = value;
                OnPropertyChanged(nameof(NavigationBarTitle));
            }
        }

        public string Uri
        {
            get { return _uri; }
            set
            {
                _uri = value;
                OnPropertyChanged(nameof(Uri));
            }
        }
    }
}
