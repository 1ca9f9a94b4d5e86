/*
 * A reusable function button that forwards its bindable properties to the inner button btnFunc and
 * styles the innerFrame and outerFrame around it. Each property's change callback copies the new
 * value to the inner button or recolours the frames. IsEnabled only changes appearance: text
 * colour, inner opacity and outer background. HighlightKey and HighlightValue work as a pair, and
 * both feed ChangeHighlight, which marks the button when they match. ChangeHighlight reads
 * IsEnabled, so enabled state and highlight share the outer frame's background.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics; // Colors クラス用
using System.Windows.Input;

namespace Galrinor.Views.v2
{
    public partial class MainViewFuncButton : ContentView
    {
        // ボタンのテキストをバインドするプロパティ
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(MainViewFuncButton),
            defaultValue: string.Empty,
            propertyChanged: OnTextPropertyChanged);

        // ボタンのフォントをバインドする Stringプロパティ
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
            propertyName: "FontFamily",
            returnType: typeof(string),
            declaringType: typeof(MainViewFuncButton),
            defaultValue: string.Empty,
            propertyChanged: OnFontFamilyPropertyChanged);

        // ボタンコマンドをバインドするプロパティ
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(MainViewFuncButton),
            defaultValue: null,
            propertyChanged: OnCommandPropertyChanged);

        // ボタンの有効／無効をバインドするプロパティ
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(
            propertyName: "IsEnabled",
            returnType: typeof(bool),
            declaringType: typeof(MainViewFuncButton),
            defaultValue: true,
            propertyChanged: OnIsEnabledPropertyChanged);

        // ボタン強調表示用のキー文字をバインドするプロパティ
        public static readonly BindableProperty HighlightKeyProperty = BindableProperty.Create(
            propertyName: "HighlightKey",
            returnType: typeof(string),
            declaringType: typeof(MainViewFuncButton),
            defaultValue: null,
            propertyChanged: OnHighlightKeyChanged);

        // ボタン強調表示用の値文字をバインドするプロパティ
        public static readonly BindableProperty HighlightValueProperty = BindableProperty.Create(
            propertyName: "HighlightValue",
            returnType: typeof(string),
            declaringType: typeof(MainViewFuncButton),
            defaultValue: null,
            propertyChanged: OnHighlightValueChanged);

        public MainViewFuncButton()
        {
            // Builds btnFunc, innerFrame and outerFrame from the XAML. Change callbacks do not run
            // for default values, so the initial look comes from the XAML, not from these
            // callbacks.
            InitializeComponent();
        }

        // プロパティに値が設定されたときの動作
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// The two highlight properties form a pair. For example, key "F1" and value "F1" give the
        /// highlight; "F1" and "F2" give dark grey.
        /// </summary>
        public string HighlightKey
        {
            get { return (string)GetValue(HighlightKeyProperty); }
            set { SetValue(HighlightKeyProperty, value); }
        }

        public string HighlightValue
        {
            get { return (string)GetValue(HighlightValueProperty); }
            set { SetValue(HighlightValueProperty, value); }
        }

        // ボタンのテキストに値が設定されたときの動作
        private static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as MainViewFuncButton;
            // Values that are null or not strings are ignored, so setting Text to null leaves the
            // previous text on the inner button.
            if (control == null || !(newValue is string))
            {
                return;
            }
            control.btnFunc.Text = (string)newValue;
        }

        // ボタンのフォントに値が設定されたときの動作
        private static void OnFontFamilyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as MainViewFuncButton;
            if (control == null || !(newValue is string))
            {
                return;
            }
            control.btnFunc.FontFamily = (string)newValue;
        }

        // ボタンコマンドに値が設定されたときの動作
        private static void OnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as MainViewFuncButton;
            // A null command is also ignored here, so clearing Command leaves the previously
            // assigned command on btnFunc.
            if (control == null || !(newValue is ICommand))
            {
                return;
            }
            control.btnFunc.Command = (ICommand)newValue;
        }

        // ボタンの有効／無効に値が設定されたときの動作
        private static void OnIsEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as MainViewFuncButton;
            if (control == null || !(newValue is bool))
            {
                return;
            }

            // This only restyles the control; the inner button's own enabled state is not set
            // here.
            bool isEnabled = (bool)newValue;
            // Enabled shows white text on a half-transparent inner frame with a dark grey outer
            // frame. Disabled uses darker text, a fully opaque inner frame and a transparent outer
            // frame. Re-enabling resets the outer frame to dark grey without rechecking the
            // highlight. The highlight returns on the next HighlightKey or HighlightValue change.
            if (isEnabled)
            {
                control.btnFunc.TextColor = Colors.White;
                control.innerFrame.Opacity = 0.5;
                control.outerFrame.BackgroundColor = Colors.DarkGray;
            }
            else
            {
                control.btnFunc.TextColor = Color.FromArgb("444444");
                control.innerFrame.Opacity = 1.0;
                control.outerFrame.BackgroundColor = Colors.Transparent;
            }
        }

        // HighlightKeyプロパティが変更されたときの動作
        private static void OnHighlightKeyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as MainViewFuncButton;
            // Unlike the other callbacks, null is accepted here, so clearing the key removes the
            // highlight. The other half of the pair is read from the control's current property
            // value.
            if (newValue != null && !(newValue is string))
            {
                return;
            }

            // Passes the new key together with the current HighlightValue, so whichever of the
            // pair is set last decides the result.
            ChangeHighlight(control, (string)newValue, control.HighlightValue);
        }

        // HighlightValueプロパティが変更されたときの動作
        private static void OnHighlightValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as MainViewFuncButton;
            if (newValue != null && !(newValue is string))
            {
                return;
            }

            ChangeHighlight(control, control.HighlightKey, (string)newValue);
        }

        // ボタン強調表示を変更する処理
        private static void ChangeHighlight(MainViewFuncButton view, string key, string value)
        {
            // Returning early keeps the transparent background set when the control was disabled,
            // so a disabled button never shows the highlight.
            if (view.IsEnabled == false)    // 非活性時は強調表示をしない
            {
                return;
            }
            // Both strings must be non-empty and equal. Two empty or null values give dark grey,
            // not the highlight.
            if (string.IsNullOrEmpty(key) == false && string.IsNullOrEmpty(value) == false && key == value)
            {
                view.outerFrame.BackgroundColor = Color.FromArgb("FFCC00");
            }
            else
            {
                // Dark grey matches the normal enabled background set in
                // OnIsEnabledPropertyChanged, so removing the highlight returns to the plain
                // enabled look.
                view.outerFrame.BackgroundColor = Colors.DarkGray;
            }
        }
    }
}
