using Galrinor.Shared;

namespace Galrinor.Screens
{
    /// <summary>
    /// The app's versions, device and customer, the update link, and the terms, personal
    /// information and help pages (AboutAppPageViewModel).
    /// </summary>
    public partial class AboutAppPage : ContentPageBase, IFocusController
    {
        public AboutAppPage()
        {
            this.InitializeComponent();
            this.BindingContext = new AboutAppPageViewModel();
        }

        public View[] GetFocasables()
        {
            return new View[] { this.btnVersion, this.btnUpdate, this.btnTerms, this.btnPersonalInfo, this.btnHelp };
        }
    }
}
