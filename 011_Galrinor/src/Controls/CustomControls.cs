using System.Windows.Input;

namespace Galrinor.Controls
{
    /// <summary>
    /// An Entry whose underline colour the platform renderer draws.
    /// </summary>
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty UnderlineColorProperty =
            BindableProperty.Create(nameof(UnderlineColor), typeof(Color), typeof(CustomEntry), Colors.Transparent);

        public Color UnderlineColor
        {
            get { return (Color)GetValue(UnderlineColorProperty); }
            set { SetValue(UnderlineColorProperty, value); }
        }

        /// <summary>
        /// Deletes the last character, as the Back key does on a handset while text is entered.
        /// </summary>
        public void Del()
        {
            if (!string.IsNullOrEmpty(Text))
                Text = Text.Substring(0, Text.Length - 1);
        }

        /// <summary>
        /// The screen's key handler, which gets the handset's keys while the entry has the focus.
        /// </summary>
        public Galrinor.Shared.IKeyEventHandlerV2 ParentKeyEventHandler { get; private set; }

        public void SetParentKeyEventhandler(Galrinor.Shared.IKeyEventHandlerV2 handler)
        {
            ParentKeyEventHandler = handler;
        }
    }

    public class CustomEditor : Editor
    {
    }

    public class CustomPicker : Picker
    {
        /// <summary>
        /// Opens the picker's list, as a tap on it does.
        /// </summary>
        public void Open()
        {
            Focus();
        }
    }

    public class CheckBox : Microsoft.Maui.Controls.CheckBox
    {
    }

    /// <summary>
    /// A ViewCell with the background colour its selected row takes.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(CustomViewCell), Colors.Transparent);

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }

    /// <summary>
    /// The round button the platform renderer draws with its colour and image.
    /// </summary>
    public class FloatingActionButton : Button
    {
        public static readonly BindableProperty ButtonColorProperty =
            BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(FloatingActionButton), Colors.Transparent);

        public Color ButtonColor
        {
            get { return (Color)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }
    }

    /// <summary>
    /// The place on a page where the calling notification button stands.
    /// </summary>
    public class CallingNotifyFAB : ContentView
    {
    }

    public class SetScrollEventArgs : EventArgs
    {
        public SetScrollEventArgs(int index, int offset)
        {
            Index = index;
            Offset = offset;
        }

        public int Index { get; }

        public int Offset { get; }
    }
}
