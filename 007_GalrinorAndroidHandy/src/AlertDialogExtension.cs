/*
 * Extension methods show an AlertDialog and then set the text of its positive, negative and
 * neutral buttons to pink. Both overloads show the dialog first and only then look up the buttons.
 * The builder overload also returns the dialog it showed.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Color = Android.Graphics.Color;

namespace Galrinor.Android.Handy
{
    public static class AlertDialogExtension
    {
        public static AlertDialog ShowHandy(this AlertDialog.Builder builder)
        {
            AlertDialog alert = null;
            // Show both creates and displays the dialog, so the instance it returns already has
            // its buttons.
            alert = builder.Show();
            SetButtonTextColor(alert);

            return alert;
        }
        public static void ShowHandy(this AlertDialog alert)
        {
            alert.Show();
            SetButtonTextColor(alert);
        }

        private static void SetButtonTextColor(AlertDialog alert)
        {
            // Every button gets the same colour. A button the dialog does not have comes back
            // null, and the null-conditional calls below skip it.
            Color pinkColor = Color.ParseColor("#FF4081");
            // ボタンを取得
            Button btnPositive = alert.GetButton((int)DialogButtonType.Positive);
            Button btnNegative = alert.GetButton((int)DialogButtonType.Negative);
            Button btnNeutral = alert.GetButton((int)DialogButtonType.Neutral);
            // ボタンの色を変更
            btnPositive?.SetTextColor(pinkColor);
            btnNegative?.SetTextColor(pinkColor);
            btnNeutral?.SetTextColor(pinkColor);
        }
    }
}
