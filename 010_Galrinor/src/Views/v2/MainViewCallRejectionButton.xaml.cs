/*
 * A reusable button view that copies its bindable Text, FontFamily and Command values onto the
 * inner btnFunc. It restyles outerFrame and innerFrame from IsEnabled and from whether
 * HighlightKey matches HighlightValue, and it is visible only while CallRejectionUtility.Instance
 * reports call rejection. The constructor runs InitializeComponent first, so the named elements
 * exist before any callback writes to them. Each property-changed callback writes straight into
 * those elements. The two highlight callbacks pair the incoming value with the other property's
 * current value, so either one can be set first.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Galrinor.Shared;

namespace Galrinor.Views.v2;

public partial class MainViewCallRejectionButton : ContentView
{
    public MainViewCallRejectionButton()
    {
        InitializeComponent();

        // Dispatching through the application dispatcher runs the IsVisible update on the UI
        // thread, whichever thread raises the event.
        CallRejectionUtility.Instance.CallRejectionEnabledUpdated += (sender, e) =>
        {
            Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() => ChangeVisible());
        };
        // Evaluated once here so the view starts with the right visibility before any update event
        // arrives.
        ChangeVisible();
    }

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(MainViewCallRejectionButton), string.Empty, BindingMode.OneWay, propertyChanged: OnTextPropertyChanged);

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly BindableProperty FontFamilyProperty =
        BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(MainViewCallRejectionButton), string.Empty, BindingMode.OneWay, propertyChanged: OnFontFamilyPropertyChanged);

    public string FontFamily
    {
        get => (string)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MainViewCallRejectionButton), null, BindingMode.OneWay, propertyChanged: OnCommandPropertyChanged);

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public static readonly BindableProperty IsEnabledProperty =
        BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MainViewCallRejectionButton), true, BindingMode.OneWay, propertyChanged: OnIsEnabledPropertyChanged);

    public bool IsEnabled
    {
        get => (bool)GetValue(IsEnabledProperty);
        set => SetValue(IsEnabledProperty, value);
    }

    public static readonly BindableProperty HighlightKeyProperty =
        BindableProperty.Create(nameof(HighlightKey), typeof(string), typeof(MainViewCallRejectionButton), null, BindingMode.OneWay, propertyChanged: OnHighlightKeyChanged);

    public string HighlightKey
    {
        get => (string)GetValue(HighlightKeyProperty);
        set => SetValue(HighlightKeyProperty, value);
    }

    public static readonly BindableProperty HighlightValueProperty =
        BindableProperty.Create(nameof(HighlightValue), typeof(string), typeof(MainViewCallRejectionButton), null, BindingMode.OneWay, propertyChanged: OnHighlightValueChanged);

    public string HighlightValue
    {
        get => (string)GetValue(HighlightValueProperty);
        set => SetValue(HighlightValueProperty, value);
    }

    private static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not MainViewCallRejectionButton view) return;
        // A null or non-string value returns early, so clearing Text leaves the button showing its
        // last text.
        if (newValue is not string value) return;

        view.btnFunc.Text = (string)newValue;
    }

    private static void OnFontFamilyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not MainViewCallRejectionButton view) return;
        if (newValue is not string value) return;

        view.btnFunc.FontFamily = (string)newValue;
    }

    private static void OnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not MainViewCallRejectionButton view) return;
        // Setting Command to null is ignored by this check, so the previously assigned command
        // stays attached to btnFunc.
        if (newValue is not ICommand value) return;

        view.btnFunc.Command = (ICommand)newValue;
    }

    private static void OnIsEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not MainViewCallRejectionButton view) return;
        if (newValue is not bool isEnabled) return;

        // Both branches set the same three members, so switching IsEnabled replaces any highlight
        // styling applied earlier; the highlight is not recomputed afterwards.
        if (isEnabled)
        {
            view.btnFunc.TextColor = Colors.White;
            view.innerFrame.Opacity = 0.5;
            view.outerFrame.BackgroundColor = Colors.DarkGray;
            return;
        }
        view.btnFunc.TextColor = Color.FromArgb("444444");
        view.innerFrame.Opacity = 1;
        view.outerFrame.BackgroundColor = Colors.Transparent;
    }

    private static void OnHighlightKeyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not MainViewCallRejectionButton view) return;
        // Null is let through on purpose, so clearing the key removes the highlight; any other
        // non-string type is ignored.
        if (newValue != null && newValue is not string) return;

        ChangeHighlight(view, (string?)newValue, view.HighlightValue);
    }

    private static void OnHighlightValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not MainViewCallRejectionButton view) return;
        if (newValue != null && newValue is not string) return;

        ChangeHighlight(view, view.HighlightKey, (string?)newValue);
    }

    private static void ChangeHighlight(MainViewCallRejectionButton view, string? key, string? value)
    {
        // While IsEnabled is false, highlight changes are dropped and the disabled styling stays
        // as set by OnIsEnabledPropertyChanged.
        if (view.IsEnabled == false) return;

        // Example: key "A" and value "A" give the yellow outer frame at inner opacity 0.4; key "A"
        // with value "B", or either side null or empty, falls to the reset below.
        if (string.IsNullOrEmpty(key) == false
            && string.IsNullOrEmpty(value) == false
            && key == value)
        {
            view.outerFrame.BackgroundColor = Color.FromArgb("FFCC00");
            view.innerFrame.Opacity = 0.4;
            return;
        }

        // Any non-match resets to a white outer frame and full inner opacity, replacing the dark
        // gray set by the enabled style.
        view.outerFrame.BackgroundColor = Colors.White;
        view.innerFrame.Opacity = 1;
    }

    private void ChangeVisible()
    {
        // Visibility depends only on IsInCallReject, read at construction and again on each
        // CallRejectionEnabledUpdated event.
        IsVisible = CallRejectionUtility.Instance.IsInCallReject();
    }
}
