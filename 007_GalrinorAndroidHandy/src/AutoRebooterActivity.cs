/*
 * A transparent, single-instance activity that shows the shared countdown dialog with the reboot
 * message. When the countdown ends or the user confirms, it records the reboot time and reboots
 * the device.
 */
using Android.App;
using Android.OS;
using Microsoft.Maui.Controls;
using Plugin.XamarinUtil.Logging;
using System;
using System.Threading.Tasks;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Resx;

namespace Galrinor.Android.Handy
{
    [Activity(Theme = "@style/Theme.Translucent", LaunchMode = global::Android.Content.PM.LaunchMode.SingleInstance, Name = "jp.renvero.imesh.type.m.AutoRebooterActivity")]    
    public class AutoRebooterActivity : CountDownActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate, which formats this text into the dialog. {0} becomes the
            // remaining seconds, for example " (30)" at the start.
            reqMessage = AppResources.CountDown_Message_Reboot + " ({0})";
            base.OnCreate(savedInstanceState);
        }
        protected override void ExecAfterCountDown()
        {
            try
            {
                EventLogger.LogDebug("iMESH", $"SYSUPD AutoRebooterActivity 再起動実行");
                // Stored first so that AutoRebooter's same-day check skips any further reboot
                // today.
                Settings.AutoRebootTime = DateTime.Now;
                Task.Run(() => { try { EventLogger.Flush(); } catch { } } );
                // The reboot waits 2 seconds, which gives the log flush started just above that
                // long to run.
                Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    DependencyService.Get<IApplicationService>().Reboot();
                });
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "SYSUPD AutoRebooterActivity エラー：", ex);
            }
        }
    }
}
