/*
 * Adjusts the native Android text field behind a CustomEntry. When the element attaches it sets
 * colors, the underline tint and numeric input types; it also handles the Back key before the
 * input method sees it, and places the cursor on focus. The Back key and focus behaviour both
 * depend on ViewSettings.Layout, so the same entry acts differently in the Controler layout.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Java.Lang;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Platform;
using Galrinor.Controls;
using Galrinor.Shared;
using Debug = System.Diagnostics.Debug;
using EditText = Android.Widget.EditText;
using Keyboard = Android.Widget.Keyboard;

namespace Galrinor.Droid.Renderer
{
    public class CustomEntryRenderer : EntryRenderer
    {
        //****************************************
        // Member Functions
        //****************************************
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // All styling is skipped while the element is detached or the native view has not been
            // created yet.
            if (Control == null || Element == null)
                return;
           
            if(((CustomEntry)Element).TextColor != null)
                Control.SetTextColor(((CustomEntry)Element).TextColor.ToAndroid());

            if (((CustomEntry)Element).PlaceholderColor != null)
            {
                Control.UpdatePlaceholderColor(((CustomEntry)Element).PlaceholderColor);
            }

            // SrcAtop tints the field's existing background drawable with UnderlineColor and keeps
            // the drawable's shape.
            Control.Background.SetColorFilter(((CustomEntry)Element).UnderlineColor.ToAndroid(), global::Android.Graphics.PorterDuff.Mode.SrcAtop);

            // Only a Numeric keyboard overrides InputType. With IsPassword the digits are masked;
            // otherwise plain number input is used.
            if (((CustomEntry)Element).Keyboard == Microsoft.Maui.Keyboard.Numeric)
            {
                if (((CustomEntry)Element).IsPassword)
                    Control.InputType = InputTypes.ClassNumber | InputTypes.NumberVariationPassword;
                else
                    Control.InputType = InputTypes.ClassNumber;
            }
        }
        
        /// <summary>
        /// Intercepts Back on key-down while the entry has text. Outside the Controler layout it
        /// calls Del on the entry and consumes the key. In the Controler layout it returns false
        /// without calling the base. Key-up, other keys and an empty entry all go through the base
        /// handling.
        /// </summary>
        public override bool DispatchKeyEventPreIme(global::Android.Views.KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                CustomEntry entry = Element as CustomEntry;
                if (entry != null && e.Action == KeyEventActions.Down)
                {
                    if (!System.String.IsNullOrEmpty(entry.Text))
                    {
                        if (ViewSettings.Layout == GalrinorViewLayouts.Controler)
                        {
                            return false;
                        }
                        else
                        {
                            entry.Del();
                            return true;
                        }
                    }
                }
            }
            return base.DispatchKeyEventPreIme(e);
        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (ViewSettings.Layout == GalrinorViewLayouts.Controler)
            {
                CustomEntry entry = Element as CustomEntry;
                if (entry != null && e.Focus == true)
                {
                    // Puts the cursor after the last character: a 5-character text gets position
                    // 5, and null text gets 0.
                    entry.CursorPosition = entry.Text?.Length ?? 0;
                }
            }
            base.OnFocusChangeRequested(sender, e);
        }
    }
}
