/*
 * Relays raw Android touch events from the native button to a ButtonBase element as pressed,
 * released and tapped calls, and applies the element's text color. OnElementChanged runs the base
 * setup first. It then attaches a Touch handler to the native Control, and that handler uses the
 * element captured at attach time.
 */
using System;
using Android.Content;
using Android.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Graphics;
using Galrinor.Controls;

namespace Galrinor.Droid.Renderer
{
    public class ButtonBaseRenderer : ButtonRenderer
    {
        //****************************************
        // Member Functions
        //****************************************
        private Context _context;

        public ButtonBaseRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            var customButton = e.NewElement as ButtonBase;
            var thisButton = Control;

            // Down reports a press. Up or Cancel reports a release. Only an Up inside the view
            // also counts as a tap, so a Cancel ends the press without a tap.
            thisButton.Touch += (sender, ev) =>
            {
                // Masking strips the pointer-index bits from the action, so the comparison sees
                // only the action kind.
                switch (ev.Event.Action & MotionEventActions.Mask)
                {
                    // タッチされた
                    case MotionEventActions.Down:
                        {
                            customButton.OnPressed();
                            break;
                        }
                    // タッチが終了した
                    case MotionEventActions.Up:
                        customButton.OnReleased();
                        // Upの時点でのタッチ位置がViewの範囲内であるかを調査する
                        // やらないと、CustomButton以外の領域でUpされた時にもTappedとして判定されてしまう
                        var buttonRect = new Rect(0,0,thisButton.Width, thisButton.Height);
                        // GetX and GetY are relative to the view. On a 100 by 40 button, an Up at
                        // (30, 20) is a tap, while an Up at (30, 55) is only a release.
                        if (buttonRect.Contains(ev.Event.GetX(), ev.Event.GetY()))
                        {
                            customButton.OnTapped();
                            
                        }
                        break;

                    case MotionEventActions.Cancel:
                        customButton.OnReleased();
                        break;
                    // TouchEvent発送中
                    case MotionEventActions.Move:
                        break;
                }
            };
            // This runs after the base update, so the element's TextColor replaces the color the
            // base renderer set. A null TextColor leaves the native color as it is.
            if (Element != null && Element.TextColor != null)
                Control.SetTextColor(Microsoft.Maui.Controls.Compatibility.Platform.Android.ColorExtensions.ToAndroid(Element.TextColor));
        }
    }
}
