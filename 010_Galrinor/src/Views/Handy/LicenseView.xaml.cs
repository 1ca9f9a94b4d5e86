/*
 * Sets up a license input form: the constructor builds the controls, attaches a new
 * LicenseViewModel, wires focus handlers, then adapts the layout to the on-premise setting.
 * GetFocasables gives the focus controller a fixed, ordered list of focusable controls.
 */
using Galrinor.Shared;

namespace Galrinor.Views.Handy;

public partial class LicenseView : ContentViewBase, IFocusController
{
    public LicenseView()
    {
        InitializeComponent();
        BindingContext = new LicenseViewModel();
        FocusControl();
        if(AppConfiguration.IsOnpremise) {
            // A height of 0 collapses rows 0 and 2 while keeping their controls in the grid, so
            // the other rows keep their indexes.
            inputGrid.RowDefinitions[0].Height = 0;
            inputGrid.RowDefinitions[2].Height = 0;
        } else {
            btnServerSetting.IsVisible = false;
        }
    }

    private void FocusControl()
    {
        entrtAccountId.Unfocused += (sender, e) =>
        {
            entrtAccountId.Keyboard = null;
        };

        entrtPassword.Unfocused += (sender, e) =>
        {
            entrtPassword.Keyboard = null;
        };

        entrtAuthCode.Unfocused += (sender, e) =>
        {
            entrtAuthCode.Keyboard = null;
        };
        entrtUserAgentCd.Unfocused += (sender, e) =>
        {
            entrtUserAgentCd.Keyboard = null;
        };

        // Each button opens its picker by focusing it, and a selection sends focus back to that
        // button.
        btnAgentType.Command = new Command<string>((key) =>
        {
            pickerAgentType.Focus();
        });

        pickerAgentType.SelectedIndexChanged += (sender, e) =>
        {
            btnAgentType.Focus();
        };

        btnRegion.Command = new Command<string>((key) =>
        {
            pickerRegion.Focus();
        });

        pickerRegion.SelectedIndexChanged += (sender, e) =>
        {
            btnRegion.Focus();
        };
    }

    public View[] GetFocasables()
    {
        var list = new List<View>();
        list.Add(entrtAccountId);
        list.Add(entrtPassword);
        list.Add(entrtAuthCode);
        list.Add(entrtUserAgentCd);
        list.Add(btnAgentType);
        list.Add(btnRegion);
        list.Add(btnSwitchAuthCode);
        // The inner MyButtonBase is listed, not the btnGetLicense wrapper itself.
        list.Add(btnGetLicense.MyButtonBase);
        return list.ToArray();
    }
}
