/*
 * A .NET MAUI view that shows connection status through a view model it creates for itself.
 * Refresh and OnMainView pass calls on to that view model. The two size settings are held as
 * strings and turned into numbers when they change. The icon size sets both the width and the
 * height of statusIcon.
 */
using Microsoft.Maui.Controls;
using Galrinor.Shared;

namespace Galrinor.Controls;

public partial class ConnectionStatus : ContentViewBase
{
    /// <summary>
    /// The default comes from the app resource "FontSize_S". If that resource is not a string, the
    /// default is null.
    /// </summary>
    public static readonly BindableProperty StatusFontSizeProperty = BindableProperty.Create(
        nameof(StatusFontSize),
        typeof(string),
        typeof(ConnectionStatus),
        Application.Current.Resources["FontSize_S"] as string,
        BindingMode.TwoWay,
        propertyChanged: OnFontSizePropertyChanged);

    public static readonly BindableProperty StatusIconSizeProperty = BindableProperty.Create(
        nameof(StatusIconSize),
        typeof(string),
        typeof(ConnectionStatus),
        "40",
        BindingMode.TwoWay,
        propertyChanged: OnIconSizePropertyChanged);

    public ConnectionStatus()
    {
        InitializeComponent();
        // Bindable properties do not raise their changed callback for default values, so the
        // callbacks are run by hand here. This makes the default icon size of "40" take effect.
        OnFontSizePropertyChanged(this, null, StatusFontSize);
        OnIconSizePropertyChanged(this, null, StatusIconSize);
        // Refresh, OnMainView and the finalizer all cast BindingContext to this type, so setting
        // any other context would make those casts throw.
        BindingContext = new ConnectionStatusViewModel();
    }

    ~ConnectionStatus()
    {
        ((ConnectionStatusViewModel)BindingContext).Dispose();
    }

    public void Refresh()
    {
        ((ConnectionStatusViewModel)BindingContext).RefreshStatus();
    }

    public string StatusFontSize
    {
        get => (string)GetValue(StatusFontSizeProperty);
        set => SetValue(StatusFontSizeProperty, value);
    }

    public string StatusIconSize
    {
        get => (string)GetValue(StatusIconSizeProperty);
        set => SetValue(StatusIconSizeProperty, value);
    }

    public bool OnMainView
    {
        set => ((ConnectionStatusViewModel)BindingContext).OnMainView = value;
    }

    private static void OnFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not ConnectionStatus || newValue is not string text)
            return;

        double.TryParse(text, out _);
    }

    private static void OnIconSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not ConnectionStatus control || newValue is not string text)
            return;

        // Text that cannot be parsed, such as "abc", leaves the icon at its current size.
        if (!double.TryParse(text, out double size))
            return;

        control.statusIcon.WidthRequest = size;
        control.statusIcon.HeightRequest = size;
    }
}
