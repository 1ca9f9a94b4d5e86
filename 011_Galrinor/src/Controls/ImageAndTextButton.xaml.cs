/*
 * A MAUI content view that combines an image, a label and an inner button, and forwards taps to a
 * bindable Command with its CommandParameter. Property-changed callbacks copy the bindable text,
 * image and alignment values into the named child controls. The inner button's own Command calls
 * OnClicked. When DefenceDoubleTouch is true, OnClicked drops a tap that comes within 500 ms of
 * the previous one, or one that arrives before an earlier Execute call has returned.
 */
namespace Galrinor.Controls;

public partial class ImageAndTextButton : Galrinor.Shared.ContentViewBase
{
    public static readonly BindableProperty DefenceDoubleTouchProperty =
        BindableProperty.Create(nameof(DefenceDoubleTouch), typeof(bool), typeof(ImageAndTextButton),
            defaultValue: true, propertyChanged: null);

    public static readonly BindableProperty ImageSourceProperty =
        BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageAndTextButton),
            default(ImageSource), propertyChanged: OnImageSourcePropertyChanged);

    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
        typeof(ImageAndTextButton), "ImageAndTextButton", BindingMode.OneWay, null, OnTextPropertyChanged, null, null);

    public static readonly BindableProperty HorizontalTextAlignmentProperty =
        BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(ImageAndTextButton),
            TextAlignment.Start, BindingMode.OneWay, null, OnHorizontalTextAlignmentPropertyChanged);

    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command),
        typeof(System.Windows.Input.ICommand), typeof(ImageAndTextButton),
        propertyChanged: null,
        defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter),
        typeof(object), typeof(ImageAndTextButton),
        null, BindingMode.TwoWay);

    /// <summary>
    /// Guards _eventLocks, which holds the names of handlers whose command execution is in
    /// progress.
    /// </summary>
    private object _eventLocksSync = new();
    private List<string> _eventLocks = new();

    public ImageAndTextButton()
    {
        InitializeComponent();
        // Property-changed callbacks do not run for default values, so these calls push the
        // defaults into the child controls. A null ImageSource default is skipped by its callback.
        OnTextPropertyChanged(this, null, Text);
        OnImageSourcePropertyChanged(this, null, ImageSource);
        OnHorizontalTextAlignmentPropertyChanged(this, null, HorizontalTextAlignment);
        // Taps on the inner button reach OnClicked only through this command. The outer Command is
        // never attached to the inner button directly.
        button.Command = new Command(() => OnClicked(this, null));
    }

    private DateTime _lastTouchTime = DateTime.MinValue;

    private void OnClicked(object sender, EventArgs e)
    {
        if (DefenceDoubleTouch)
        {
            lock (_eventLocksSync)
            {
                if (_eventLocks.Contains("OnClicked"))
                    return;
                // The timestamp is updated even when the tap is rejected, so a steady burst keeps
                // being dropped. Taps at 0, 400 and 800 ms: 400 is dropped (400 <= 500), and 800
                // is dropped too, because it is compared with 400. The first tap compares against
                // MinValue and passes.
                var lastTouchTime = _lastTouchTime;
                _lastTouchTime = DateTime.Now;
                if (Math.Abs((DateTime.Now - lastTouchTime).TotalMilliseconds) <= 500)
                    return;
                // Registered inside the lock before Execute, so a tap arriving during execution
                // returns at the Contains check.
                _eventLocks.Add("OnClicked");
            }
        }

        try
        {
            if (Command != null)
            {
                if (Command.CanExecute(CommandParameter))
                    Command.Execute(CommandParameter);
            }
        }
        finally
        {
            // Released in finally so that a throwing command does not leave the button permanently
            // locked.
            if (DefenceDoubleTouch)
            {
                lock (_eventLocksSync)
                {
                    _eventLocks.Remove("OnClicked");
                }
            }
        }
    }

    /// <summary>
    /// Exposes the inner button so callers can style or inspect it directly.
    /// </summary>
    public ButtonBase MyButtonBase
    {
        get { return button; }
    }

    public bool DefenceDoubleTouch
    {
        get => (bool)GetValue(DefenceDoubleTouchProperty);
        set => SetValue(DefenceDoubleTouchProperty, value);
    }


    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public ImageSource ImageSource
    {
        get => (ImageSource)GetValue(ImageSourceProperty);
        set => SetValue(ImageSourceProperty, value);
    }

    public TextAlignment HorizontalTextAlignment
    {
        get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
        set => SetValue(HorizontalTextAlignmentProperty, value);
    }

    public System.Windows.Input.ICommand Command
    {
        get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => (object)GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    private static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object? newValue)
    {
        // Null or non-string values are ignored, so setting Text to null leaves the label's
        // previous text in place.
        if (bindable is not ImageAndTextButton imgAndTextBtn || newValue is not string stringProperty) return;
        imgAndTextBtn.textLabel.Text = stringProperty;
    }

    private static void OnImageSourcePropertyChanged(BindableObject bindable, object oldValue, object? newValue)
    {
        if (bindable is not ImageAndTextButton imgAndTextBtn || newValue is not ImageSource imageSource) return;
        imgAndTextBtn.img.Source = imageSource;
    }

    private static void OnHorizontalTextAlignmentPropertyChanged(BindableObject bindable, object oldValue,
        object newValue)
    {
        if (bindable is not ImageAndTextButton imgAndTextBtn || newValue is not TextAlignment textAlignmentProperty)
            return;
        imgAndTextBtn.textLabel.HorizontalTextAlignment = textAlignmentProperty;
    }
}
