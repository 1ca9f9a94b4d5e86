/*
 * Sets up the key-lock type setting screen and keeps keyboard focus on its button. Closing the
 * picker, Up while the picker has focus, and Down while it lacks focus all move focus to that
 * button.
 */
using Microsoft.Maui.Controls;
using Galrinor.Shared;

namespace Galrinor.Screens
{
    public partial class KeyLockSettingPage : ContentPageBase, IFocusController, IKeyEventHandler
    {
        public KeyLockSettingPage()
        {
            InitializeComponent();
            this.BindingContext = new KeyLockSettingPageViewModel();
            // Must come after the BindingContext assignment, because ViewModel casts
            // BindingContext and would be null before it.
            ViewModel.PkrKeyLockType = this.pkrKeyLockType;

            this.pkrKeyLockType.Unfocused += PkrKeyLockType_Unfocused;
        }
        public KeyLockSettingPageViewModel ViewModel => BindingContext as KeyLockSettingPageViewModel;

        public View[] GetFocasables()
        {
            // Only the button is listed, so the picker is left out of the focus order.
            return new View[] { this.btnKeyLockType };
        }

        void PkrKeyLockType_Unfocused(object sender, FocusEventArgs e)
        {
            this.btnKeyLockType.Focus();  // ピッカーを開いた後に閉じた際に、他の要素にフォーカスが移ると、ボタンが表示された場合が存在するので、このタイミングで強制的にフォーカスを移します。
        }

        public bool OnKeyEvent(string keyEvent)
        {
            // A true result marks the key as handled here. Other keys, and Up or Down in the other
            // focus state, return false.
            switch (keyEvent)
            {
                case "UpKeyDown":
                    if (this.pkrKeyLockType.IsFocused)
                    {
                        this.btnKeyLockType.Focus();
                        return true;
                    }
                    break;
                case "DownKeyDown":
                    // Focuses the button even when the button already has focus, and still reports
                    // the key as handled.
                    if (!this.pkrKeyLockType.IsFocused)
                    {
                        this.btnKeyLockType.Focus();
                        return true;
                    }
                    break;
            }
            return false;
        }
    }
}
