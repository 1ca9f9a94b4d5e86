/*
 * Code-behind for a content view that binds a new display name view model and reports its name
 * text box as the only focusable control.
 */
using Galrinor.Shared;
using Microsoft.Maui.Controls;

namespace Galrinor.Views
{
	public partial class DisplayNameSettingContentView : ContentViewBase, IFocusController
    {
		public DisplayNameSettingContentView ()
		{
			InitializeComponent ();
			BindingContext = new DisplayNameSettingPageViewModel();
		}
		public DisplayNameSettingPageViewModel ViewModel => BindingContext as DisplayNameSettingPageViewModel;

        public View[] GetFocasables()
        {
            return new View[] { this.txtDisplayName };
        }
    }
}
