/*
 * Builds the license screen's whole visual tree in code. The screen is a scrolling form for
 * sign-in details, agent code, agent type and region, with action buttons below it and a
 * full-screen overlay that holds two menus. Every control is wired to the binding context by
 * string paths, so the context's properties and commands decide which sign-in block shows, what
 * the buttons do and which popup is visible. Styles and font sizes are looked up in the view's own
 * resources first, then in the application's resources. Text is translated from keys, and colors
 * follow theme keys.
 */
using Galrinor.Shared;
using Galrinor.Controls;
using System.Diagnostics.CodeAnalysis;
using Galrinor.Effects;
using Galrinor.Handy.Views.v2;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Galrinor.Views.Handy;

public partial class LicenseView : ContentViewBase, IFocusController
{
    /// <summary>
    /// Both keys are applied with SetDynamicResource, so swapping the resource values at runtime
    /// recolors the controls live.
    /// </summary>
    private const string HeaderTextColorKey = "Main_View_Header_Text_Color";
    private const string HeaderLineColorKey = "Main_View_Header_Line_Color";

    /// <summary>
    /// Both sign-in blocks share row 0 of this grid, and the AuthTypeIsStandard and
    /// AuthTypeIsAuthCode bindings pick which one is visible and enabled.
    /// </summary>
    private Grid inputGrid;
    private CustomEntry entrtAccountId;
    private CustomEntry entrtPassword;
    private CustomEntry entrtAuthCode;
    private CustomEntry entrtUserAgentCd;
    private ButtonBase btnAgentType;
    /// <summary>
    /// Each picker shares a grid cell with its transparent selector button and is added after it,
    /// so it is drawn on top.
    /// </summary>
    private Picker pickerAgentType;
    private ButtonBase btnRegion;
    private Picker pickerRegion;
    private ButtonBase btnSwitchAuthCode;
    private ImageAndTextButton btnGetLicense;
    private ButtonBase btnServerSetting;
    private Grid menuContainer;
    private Grid dualSimMenuContainer;

    /// <summary>
    /// Marks every listed field non-null once this runs, so it must be called before any field is
    /// used.
    /// </summary>
    [MemberNotNull(nameof(inputGrid), nameof(entrtAccountId), nameof(entrtPassword), nameof(entrtAuthCode),
        nameof(entrtUserAgentCd), nameof(btnAgentType), nameof(pickerAgentType), nameof(btnRegion),
        nameof(pickerRegion), nameof(btnSwitchAuthCode), nameof(btnGetLicense), nameof(btnServerSetting),
        nameof(menuContainer), nameof(dualSimMenuContainer))]
    private void InitializeComponent()
    {
        var rootLayout = new AbsoluteLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        // Main page content
        var mainStack = new StackLayout
        {
            BackgroundColor = Colors.Black,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        AbsoluteLayout.SetLayoutBounds(mainStack, new Rect(0d, 0d, 1d, 1d));
        AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

        var scrollView = new ScrollView
        {
            Orientation = ScrollOrientation.Vertical,
            Margin = new Thickness(10d, 10d, 10d, 0d),
            VerticalOptions = LayoutOptions.Start
        };

        var contentGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(10d)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(10d))
            }
        };

        var borderFrame = new Frame
        {
            BackgroundColor = Colors.Transparent,
            CornerRadius = 0f,
            Style = (Style)FindStaticResource("DefaultFrameStyle"),
            InputTransparent = true
        };
        borderFrame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, HeaderLineColorKey);
        Grid.SetColumn(borderFrame, 1);
        contentGrid.Children.Add(borderFrame);

        var shadeFrame = new Frame
        {
            Opacity = 0.1,
            CornerRadius = 0f,
            Style = (Style)FindStaticResource("DefaultFrameStyle"),
            InputTransparent = true
        };
        shadeFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, HeaderLineColorKey);
        Grid.SetColumn(shadeFrame, 1);
        contentGrid.Children.Add(shadeFrame);

        inputGrid = new Grid
        {
            ColumnSpacing = 10d,
            RowSpacing = 5d,
            Margin = new Thickness(8d),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetColumn(inputGrid, 1);

        // Account / password sign-in
        var standardGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(standardGrid, 0);
        Grid.SetColumn(standardGrid, 0);
        Grid.SetColumnSpan(standardGrid, 2);
        standardGrid.SetBinding(VisualElement.IsVisibleProperty, "AuthTypeIsStandard");

        standardGrid.Children.Add(CreateFieldLabel("LicensePage_Label_AccountId", 0));
        entrtAccountId = CreateEntry("AccountId", 0);
        entrtAccountId.SetBinding(VisualElement.IsEnabledProperty, "AuthTypeIsStandard");
        standardGrid.Children.Add(entrtAccountId);

        standardGrid.Children.Add(CreateFieldLabel("LicensePage_Label_Password", 1));
        entrtPassword = CreateEntry("Password", 1);
        entrtPassword.SetBinding(VisualElement.IsEnabledProperty, "AuthTypeIsStandard");
        standardGrid.Children.Add(entrtPassword);

        inputGrid.Children.Add(standardGrid);

        // Authorization code sign-in
        var authCodeGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            }
        };
        Grid.SetRow(authCodeGrid, 0);
        Grid.SetColumn(authCodeGrid, 0);
        Grid.SetColumnSpan(authCodeGrid, 2);
        authCodeGrid.SetBinding(VisualElement.IsVisibleProperty, "AuthTypeIsAuthCode");

        var authCodeLabelGrid = new Grid
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetRow(authCodeLabelGrid, 0);
        Grid.SetColumn(authCodeLabelGrid, 0);

        var authCodeTapButton = new ButtonBase
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HeighLightColor = Colors.Transparent,
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            BorderWidth = 0d
        };
        authCodeTapButton.SetBinding(Button.CommandProperty, "TapCommand");
        authCodeTapButton.SetValue(ButtonBase.DefenceDoubleTouchProperty, false);
        authCodeLabelGrid.Children.Add(authCodeTapButton);

        var authCodeLabel = new Label
        {
            Style = (Style)FindStaticResource("BaseLabelStyle")
        };
        authCodeLabel.SetValue(Label.TextProperty, Translate("LicensePage_Label_AuthCode"));
        authCodeLabel.SetDynamicResource(Label.TextColorProperty, HeaderTextColorKey);
        authCodeLabelGrid.Children.Add(authCodeLabel);

        authCodeGrid.Children.Add(authCodeLabelGrid);

        entrtAuthCode = CreateEntry("AuthCode", 0);
        entrtAuthCode.Keyboard = Keyboard.Numeric;
        entrtAuthCode.SetBinding(VisualElement.IsEnabledProperty, "AuthTypeIsAuthCode");
        authCodeGrid.Children.Add(entrtAuthCode);

        inputGrid.Children.Add(authCodeGrid);

        // User agent code
        inputGrid.Children.Add(CreateFieldLabel("LicensePage_Label_UserAgentCd", 1));
        entrtUserAgentCd = CreateEntry("UserAgentCd", 1);
        entrtUserAgentCd.Keyboard = Keyboard.Numeric;
        inputGrid.Children.Add(entrtUserAgentCd);

        // Agent type
        inputGrid.Children.Add(CreateFieldLabel("LicensePage_Label_AgentType", 2));
        var agentTypeGrid = new Grid();
        Grid.SetRow(agentTypeGrid, 2);
        Grid.SetColumn(agentTypeGrid, 1);
        btnAgentType = CreateSelectorButton();
        agentTypeGrid.Children.Add(btnAgentType);
        pickerAgentType = CreatePicker("UaTypes", "SelectedUaType");
        pickerAgentType.ItemDisplayBinding = new Binding("Name");
        agentTypeGrid.Children.Add(pickerAgentType);
        inputGrid.Children.Add(agentTypeGrid);

        // Usage region
        inputGrid.Children.Add(CreateFieldLabel("LicensePage_Label_Region", 3));
        var regionGrid = new Grid();
        Grid.SetRow(regionGrid, 3);
        Grid.SetColumn(regionGrid, 1);
        btnRegion = CreateSelectorButton();
        regionGrid.Children.Add(btnRegion);
        pickerRegion = CreatePicker("Regions", "UsageRegion");
        regionGrid.Children.Add(pickerRegion);
        inputGrid.Children.Add(regionGrid);

        contentGrid.Children.Add(inputGrid);
        scrollView.Content = contentGrid;
        mainStack.Children.Add(scrollView);

        btnSwitchAuthCode = new ButtonBase
        {
            TextColor = Colors.White,
            FontSize = (double)FindStaticResource("FontSize_M"),
            BackgroundColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.Center
        };
        btnSwitchAuthCode.SetBinding(Button.TextProperty, "SwitchAuthCodeLabel");
        btnSwitchAuthCode.SetBinding(Button.CommandProperty, "SwitchAuthTypeCommand");
        mainStack.Children.Add(btnSwitchAuthCode);

        var buttonStack = new StackLayout
        {
            Spacing = 10d,
            VerticalOptions = LayoutOptions.End
        };

        btnGetLicense = new ImageAndTextButton
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(20d, 0d, 20d, 0d),
            HeightRequest = 64d
        };
        btnGetLicense.SetValue(ImageAndTextButton.HorizontalTextAlignmentProperty, TextAlignment.Start);
        btnGetLicense.SetValue(ImageAndTextButton.ImageSourceProperty,
            ((IMarkupExtension)new ImageResourceExtension { Source = "Galrinor.Images.phone.setting.png" }).ProvideValue(null!));
        btnGetLicense.SetValue(ImageAndTextButton.TextProperty, Translate("LicensePage_Btn_GetLicense"));
        btnGetLicense.SetBinding(ImageAndTextButton.CommandProperty, "ConsumeLicenseCommand");
        buttonStack.Children.Add(btnGetLicense);

        btnServerSetting = new ButtonBase
        {
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 64d
        };
        btnServerSetting.SetValue(Button.TextProperty, Translate("ServerSettingPage_Btn"));
        btnServerSetting.SetBinding(Button.CommandProperty, "ServerSettingCommand");
        btnServerSetting.SetDynamicResource(Button.TextColorProperty, HeaderTextColorKey);
        buttonStack.Children.Add(btnServerSetting);

        mainStack.Children.Add(buttonStack);
        rootLayout.Children.Add(mainStack);

        // Popup menus
        var popupGrid = new Grid();
        AbsoluteLayout.SetLayoutBounds(popupGrid, new Rect(0d, 0d, 1d, 1d));
        AbsoluteLayout.SetLayoutFlags(popupGrid, AbsoluteLayoutFlags.All);
        popupGrid.SetBinding(VisualElement.IsVisibleProperty, "IsPopupVisible");

        menuContainer = new Grid();
        menuContainer.SetBinding(VisualElement.IsVisibleProperty, "IsMenuVisible");
        menuContainer.Children.Add(CreateMenu("MenuViewModel"));
        popupGrid.Children.Add(menuContainer);

        dualSimMenuContainer = new Grid();
        dualSimMenuContainer.SetBinding(VisualElement.IsVisibleProperty, "IsDualSimMenuVisible");
        dualSimMenuContainer.Children.Add(CreateMenu("DualSimMenuViewModel"));
        popupGrid.Children.Add(dualSimMenuContainer);

        rootLayout.Children.Add(popupGrid);

        Content = rootLayout;
    }

    private Label CreateFieldLabel(string textKey, int row)
    {
        var label = new Label
        {
            Style = (Style)FindStaticResource("BaseLabelStyle"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetRow(label, row);
        Grid.SetColumn(label, 0);
        label.SetValue(Label.TextProperty, Translate(textKey));
        label.SetDynamicResource(Label.TextColorProperty, HeaderTextColorKey);
        return label;
    }

    private CustomEntry CreateEntry(string textPath, int row)
    {
        var entry = new CustomEntry
        {
            FontSize = (double)FindStaticResource("FontSize_M")
        };
        Grid.SetRow(entry, row);
        Grid.SetColumn(entry, 1);
        // OneWayToSource pushes typed text into the context, but values set on the context are
        // never shown in the entry.
        entry.SetBinding(Entry.TextProperty, new Binding(textPath, BindingMode.OneWayToSource));
        entry.SetDynamicResource(Entry.TextColorProperty, HeaderTextColorKey);
        entry.SetDynamicResource(CustomEntry.UnderlineColorProperty, HeaderTextColorKey);
        return entry;
    }

    private static ButtonBase CreateSelectorButton()
    {
        return new ButtonBase
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.Transparent
        };
    }

    private Picker CreatePicker(string itemsPath, string selectedItemPath)
    {
        var picker = new Picker
        {
            FontSize = (double)FindStaticResource("FontSize_M")
        };
        picker.SetDynamicResource(Picker.TextColorProperty, HeaderTextColorKey);
        picker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
        picker.SetBinding(Picker.SelectedItemProperty, selectedItemPath);
        return picker;
    }

    private static Grid CreateMenu(string viewModelPath)
    {
        var menuGrid = new Grid
        {
            Margin = new Thickness(10d, 35d, 10d, 35d)
        };
        var menu = new MainViewMenu
        {
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        // Binds the menu to a child object of the page's context, such as MenuViewModel.
        menu.SetBinding(BindableObject.BindingContextProperty, viewModelPath);
        menuGrid.Children.Add(menu);
        return menuGrid;
    }

    private object FindStaticResource(string key)
    {
        // A key missing from both dictionaries makes the application indexer throw, and this
        // lookup needs Application.Current to be set.
        if (Resources.TryGetValue(key, out var value))
            return value;
        return Application.Current!.Resources[key];
    }

    private static object Translate(string key)
    {
        return ((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null!);
    }
}
