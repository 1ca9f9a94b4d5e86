/*
 * Handles boot completion, package replacement, shutdown and reboot. On boot it runs Startup.Boot
 * and opens SplashActivity, unless exclusive mode and device owner are both set. After a package
 * replacement, exclusive device-owner mode with a nonzero UserAgentCd shows a toast and reboots
 * the device after two seconds through DevicePolicyManager. Non-exclusive device-owner mode with a
 * nonzero UserAgentCd runs the same boot path instead. On shutdown or reboot it logs the action
 * and flushes the event log in the background.
 */
using System.Threading.Tasks;
using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Widget;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;
using Application = Android.App.Application;
using Boot = Galrinor.Droid.Initializing.Startup;

namespace Galrinor.Droid
{
    /// <summary>
    /// ブートレシーバー
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] {
        global::Android.Content.Intent.ActionBootCompleted,
        global::Android.Content.Intent.ActionMyPackageReplaced
        , global::Android.Content.Intent.ActionShutdown
        , "android.intent.action.REBOOT"
    })]
    public class BootReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Android Broadcast Receiverインターフェースメソッドのオーバーライド
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="intent">Intent</param>
        public override void OnReceive(Context context, Intent intent)
        {
            if (global::Android.Content.Intent.ActionBootCompleted.Equals(intent.Action))
            {
                // With both flags set, this broadcast does nothing at all: no Startup.Boot and no
                // activity launch.
                if (Settings.ExclusiveMode && Settings.DeviceOwner)
                {
                    //何もしない
                    return;
                }
                (new Boot()).Boot();
                Intent launch = new Intent(context, typeof(SplashActivity));
                // A receiver's context is not an activity, so NewTask is needed for StartActivity
                // to open SplashActivity.
                launch.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(launch);
            }

            //アップデート後の再起動においてBootが機能しない為、MyPackageReplacedで実行する
            if (global::Android.Content.Intent.ActionMyPackageReplaced.Equals(intent.Action))
            {
                try
                {
                    // UserAgentCd must be nonzero as well; with 0, neither this reboot path nor
                    // the boot path below runs.
                    if (Settings.ExclusiveMode && Settings.DeviceOwner && Settings.UserAgentCd != 0)
                    {
                        // A toast failure is swallowed so the reboot is still scheduled.
                        try { Toast.MakeText(Application.Context, AppResources.Msg_Reboot2, ToastLength.Long).Show(); } catch { }

                        // Runs in the background so OnReceive returns at once; the two-second wait
                        // happens off the receiver thread.
                        Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            var dpm = (DevicePolicyManager)Application.Context.GetSystemService(global::Android.Content.Context.DevicePolicyService);
                            // The reboot is attempted only if this package is still the device
                            // owner when the delay ends.
                            if (dpm.IsDeviceOwnerApp(Application.Context.PackageName))
                            {
                                // Reboot takes the admin component, built here from AdminReceiver.
                                var receiver = new ComponentName(Application.Context.ApplicationContext, Java.Lang.Class.FromType(typeof(AdminReceiver)));
                                dpm.Reboot(receiver);
                            }
                        });
                    }
                }
                catch { /* 何もしない */ }

                // The ExclusiveMode checks in this condition and the one above are opposite, so at
                // most one of the two paths runs for a given broadcast.
                if (!Settings.ExclusiveMode && Settings.DeviceOwner && Settings.UserAgentCd != 0)
                {
                    (new Boot()).Boot();
                    Intent launch = new Intent(context, typeof(SplashActivity));
                    launch.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(launch);
                }
            }

            if (global::Android.Content.Intent.ActionShutdown.Equals(intent.Action)
                || "android.intent.action.REBOOT".Equals(intent.Action))
            {
                EventLogger.LogInfo("iMESH", "BootReceiver.OnReceive(" + intent.Action + ")");

                // The flush runs in a background task, and any exception it throws is swallowed.
                Task.Run(() => //ログ書込みが終わらないうちにアプリが落ちてしまうことを抑止
                {
                    try
                    {
                        EventLogger.Flush();
                    }
                    catch { /* 何もしない */ }
                });
            }
        }
    }
}
