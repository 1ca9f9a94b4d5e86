/*
 * Shows a countdown and then switches the SIM between its sub and main profile, chosen by the
 * "mode" intent extra, before rebooting the device. OnCreate reads the extra into the static mode
 * field and sets the countdown message. ExecAfterCountDown reads the same field to pick the
 * direction and records or clears the last switch time. It then shows a completion toast and
 * reboots three seconds later.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.OS;

using Plugin.Galrinor;
using Galrinor.Shared;
using Galrinor.Shared.MultiProfileSim;
using Galrinor.Android.Handy;
using Microsoft.Maui.Controls;
using Galrinor.Droid;


namespace Galrinor.Android.Handy.Services
{
    /// <summary>
    /// マルチプロファイルにて、プロファイルを切り替える。
    /// </summary>
    [Activity(Name = "jp.renvero.imesh.type.m.ProfileSwitchActivity", Theme = "@style/Theme.Translucent", LaunchMode = LaunchMode.SingleInstance)]
    public class ProfileSwitchActivity : CountDownActivity
    {
        /// <summary>
        /// Static, so every instance of the activity shares it; the value set by the latest
        /// OnCreate decides what ExecAfterCountDown does.
        /// </summary>
        static int mode;

        /// <summary>
        /// Debug messages go to EventLogger.LogDebug and return early, and everything else goes to
        /// LogInfo; both paths also echo to the console with a MULTIPROFSVC prefix.
        /// </summary>
        static void LogInfo(string message, bool isdebuglog = false)
        {
            if (isdebuglog)
            {
                Console.WriteLine($"MULTIPROFSVC DEBUG {message}");
                Plugin.XamarinUtil.Logging.EventLogger.LogDebug("iMESH", $"MULTIPROFSVC {message}");
                return;
            }
            Console.WriteLine($"MULTIPROFSVC INFO {message}");
            Plugin.XamarinUtil.Logging.EventLogger.LogInfo("iMESH", $"MULTIPROFSVC {message}");
        }

        /// <summary>
        /// Writes the exception message and its stack trace as two separate warning entries, each
        /// to both the console and the event log.
        /// </summary>
        static void LogWarn(Exception ex)
        {
            Console.WriteLine($"MULTIPROFSVC WARN {ex.Message}");
            Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"MULTIPROFSVC {ex.Message}");
            Console.WriteLine($"MULTIPROFSVC WARN {ex.StackTrace}");
            Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"MULTIPROFSVC {ex.StackTrace}");
        }



        protected override void OnCreate(Bundle bundle)
        {
            LogInfo("カウントダウン開始");

            // A missing extra reads as 0, so an intent without "mode" switches to the sub profile,
            // while any non-zero value switches to main.
            mode = Intent.GetIntExtra("mode", 0);
            if(mode == 0)
            {
                // The " ({0})" suffix leaves a format placeholder at the end of the localized
                // message.
                this.reqMessage = Galrinor.Shared.Resx.AppResources.MultiProfile_Msg_To_Sub + " ({0})";
            }
            else
            {
                this.reqMessage = Galrinor.Shared.Resx.AppResources.MultiProfile_Msg_To_Main + " ({0})";
            }
            base.OnCreate(bundle);
        }

        protected override void ExecAfterCountDown()
        {
            LogInfo("カウントダウン終了");
            try
            {
                ISimManager manager = DependencyService.Get<ISimManager>();
                if (mode == 0)
                {
                    manager.SwitchToSubProfile();
                    // Only the switch to the sub profile stores a time; switching back to main
                    // clears it with null.
                    manager.SetLastSwitchTime(DateTime.Now);

                }
                else
                {
                    manager.SwitchToMainProfile();
                    manager.SetLastSwitchTime(null);
                }
                // The log flush runs on its own task, which is not awaited and not ordered against
                // the reboot task below, and any exception it throws is discarded.
                Task.Run(() =>
                {
                    try
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.Flush();
                    }
                    catch
                    {
                    }
                });
                // The toast, the 3000 ms pause and the reboot run on a background task, so this
                // method returns at once, and exceptions thrown inside that task never reach the
                // catch below.
                Task.Run(async () =>
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(Galrinor.Shared.Resx.AppResources.MultiProfile_Msg_Complete, ViewSettings.Layout == GalrinorViewLayouts.Portrait);
                    await Task.Delay(3000).ConfigureAwait(false);
                    LogInfo("再起動します");
                    DependencyService.Get<IApplicationService>().Reboot();
                });
            }
            catch (Exception ex)
            {
                // Failures from the profile switch calls and from starting the tasks end up here,
                // where they are logged and not rethrown.
                LogWarn(ex);

            }
        }
    }
}
