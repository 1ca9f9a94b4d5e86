using Galrinor.Shared;

namespace Galrinor.Screens
{
    /// <summary>
    /// Maintenance: makes an auth code with this device's account, with which another device
    /// activates its licence.
    /// </summary>
    public partial class AuthCodeGenerationPage : ContentPageBase, IFocusController
    {
        public AuthCodeGenerationPage()
        {
            InitializeComponent();
            BindingContext = new AuthCodeGenerationPageViewModel();
        }

        public View[] GetFocasables()
        {
            return new View[] { btnGenerate };
        }
    }
}
