/*
 * A tab control that shows a title over two stacked images, switching between an active look and
 * an idle look and dimming itself when disabled. Each state is a bindable property whose CLR
 * setter stores the value and then restyles the named XAML elements. A value that arrives through
 * a binding reaches the property-changed callback, which re-enters that setter so the same
 * restyling runs.
 */
using Galrinor.Shared;

namespace Galrinor.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ImageTab : ContentViewBase
{
    public static readonly BindableProperty IsActiveProperty = BindableProperty.Create(nameof(IsActive), typeof(bool), typeof(ImageTab), false, propertyChanged: OnIsActivePropertyChanged);
    public static readonly BindableProperty IsTabEnableProperty = BindableProperty.Create(nameof(IsTabEnable), typeof(bool), typeof(ImageTab), false, propertyChanged: OnIsTabEnablePropertyChanged);
    public static readonly BindableProperty OnImageProperty = BindableProperty.Create(nameof(OnImage), typeof(ImageSource), typeof(ImageTab));
    public static readonly BindableProperty OffImageProperty = BindableProperty.Create(nameof(OffImage), typeof(ImageSource), typeof(ImageTab));
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ImageTab));

    /// <summary>
    /// The accent colour used for the active title text and the bottom line.
    /// </summary>
    private Color _activeColor = Color.FromArgb("FF20ADDE");
    private Color _normalBackgroundColor = Color.FromArgb("FFEEEEEE");
    private Color _normalPictureColor = Color.FromArgb("FF555555");
    public ImageTab()
    {
        InitializeComponent();
        // IsTabEnable defaults to false, so assigning true is a real change; SwitchTabEnable then
        // sets up the enabled look.
        tabBackground.BackgroundColor = _normalBackgroundColor;
        IsTabEnable = true;
    }
    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set
        {
            // SetValue with a new value fires OnIsActivePropertyChanged, which calls this setter
            // again. The inner SetValue sees an equal value and stops, so SwitchActive runs twice,
            // with the same value each time.
            SetValue(IsActiveProperty, value);
            SwitchActive(value);
        }
    }
    public bool IsTabEnable
    {
        get => (bool)GetValue(IsTabEnableProperty);
        set { SetValue(IsTabEnableProperty, value); SwitchTabEnable(value); }
    }
    public new ImageSource OnImage
    {
        get => (ImageSource)GetValue(OnImageProperty);
        set { SetValue(OnImageProperty, value); onImage.Source = value; }
    }
    public new ImageSource OffImage
    {
        get => (ImageSource)GetValue(OffImageProperty);
        set { SetValue(OffImageProperty, value); offImage.Source = value; }
    }
    public new string Text
    {
        get => (string)GetValue(TextProperty);
        set { SetValue(TextProperty, value); titleLabel.Text = value; }
    }
    private static void OnIsActivePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Ignores any bindable that is not an ImageTab, and any new value that is not a bool.
        if (bindable is not ImageTab imageTab || newValue is not bool value)
            return;
        imageTab.IsActive = value;
    }
    private static void OnIsTabEnablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not ImageTab imageTab || newValue is not bool value)
            return;
        imageTab.IsTabEnable = value;
    }
    /// <summary>
    /// onImage sits over offImage, so setting its opacity to 1 or 0 chooses which picture shows.
    /// </summary>
    private void SwitchActive(bool value)
    {
        if (value)
        {
            tabBackground.BackgroundColor = Colors.White;
            onImage.Opacity = 1;
            titleLabel.TextColor = _activeColor;
            bottomLine.Opacity = 1;
        }
        else
        {
            tabBackground.BackgroundColor = _normalBackgroundColor;
            onImage.Opacity = 0;
            titleLabel.TextColor = _normalPictureColor;
            bottomLine.Opacity = 0;
        }
    }
    private void SwitchTabEnable(bool value)
    {
        // Turns off input on the whole view, not only the look.
        IsEnabled = value;
        if (value)
        {
            bottomLine.Color = _activeColor;
            offImage.Opacity = 1;
            titleLabel.Opacity = 1;
            // An enabled tab that is already active gets its active styling applied again.
            if (IsActive)
            {
                tabBackground.BackgroundColor = Colors.White;
                onImage.Opacity = 1;
                titleLabel.TextColor = _activeColor;
                bottomLine.Opacity = 1;
            }
        }
        else
        {
            tabBackground.BackgroundColor = _normalBackgroundColor;
            onImage.Opacity = 0;
            // Disabling dims the image and the title to 40 percent opacity.
            offImage.Opacity = 0.4;
            titleLabel.TextColor = _normalPictureColor;
            titleLabel.Opacity = 0.4;
            // An active but disabled tab keeps its bottom line, greyed at 40 percent; an inactive
            // one hides it.
            if (IsActive)
            {
                bottomLine.Color = _normalPictureColor;
                bottomLine.Opacity = 0.4;
            }
            else
            {
                bottomLine.Opacity = 0;
            }
        }
    }
}
