/*
 * Acts as a home-screen entry that forwards to MainActivity; it is declared disabled, so it
 * handles the home intent only once enabled at runtime. Each resume outside developer mode asks
 * the device policy manager, on a background task, to hide the status bar. Every resume then
 * starts MainActivity with SingleTop and ClearTop, so an existing instance is brought forward
 * instead of stacking a new one.
 */
using Android.Content;
using AndroidX.AppCompat.App;
using Java.Lang;
using System;
using System.Threading.Tasks;
using Android.App;
using Android.App.Admin;
using Android.OS;
using Android.Util;
using IntentFlags = Android.Content.ActivityFlags;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Droid
{
	/// <summary>
	/// アプリケータスクからメインアクティビティを起動するためのアクティビティ
	/// </summary>
	[Activity(Theme = "@style/Theme.SplashHandy", Enabled = false, Exported = false)]
    [IntentFilter(new[] { Intent.ActionMain }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryHome })]
	public class KioskHomeActivity : AppCompatActivity
	{
        private static readonly string TAG = "X:" + typeof(KioskHomeActivity).Name;


        // This is the persistable-state form of OnCreate, so its log line appears only when
        // Android calls that form.
        public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            Log.Debug(TAG, "KioskHomeActivity.OnCreate");
            base.OnCreate(savedInstanceState, persistentState);
        }

		protected override void OnResume()
        {
            Log.Debug(TAG, "KioskHomeActivity.OnResume");
            base.OnResume();

            if (!Galrinor.Shared.Data.Local.Settings.IsDeveloperMode)
            {
                // ステータスバー非表示
                Task.Run(() =>
                {
                    try
                    {
                        var devicePolicyManager = (DevicePolicyManager)GetSystemService(Context.DevicePolicyService);
                        ComponentName admin = new ComponentName(ApplicationContext, Class.FromType(typeof(AdminReceiver)));
                        // Without the required owner status for this admin component the call
                        // throws, and the error is only logged.
                        devicePolicyManager.SetStatusBarDisabled(admin, true);
                    }
                    catch (System.Exception e)
                    {
                        Log.Error(TAG, $"OnResume() SetStatusBarDisabled error: {e}");
                    }

                });
            }

            Intent intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(IntentFlags.SingleTop | IntentFlags.ClearTop);
            StartActivity(intent);
        }
	}
}
