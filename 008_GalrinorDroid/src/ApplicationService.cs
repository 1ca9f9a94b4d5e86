/*
 * Gives shared code access to Android-only actions. It can exit, restart or reboot the app, open
 * system and settings screens mostly through MainActivity statics, and change device settings. It
 * also shows an incoming-call dialog, transcodes videos and launches other apps. Many methods
 * swallow exceptions and report failure as false, as the input path or as nothing at all, so
 * callers get a result instead of an exception. The app update, firmware update and reboot toggles
 * only start or stop their singleton helpers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Widget;
using AndroidX.Core.App;
using Java.IO;
using Microsoft.Maui.Controls;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Galrinor.Android.Handy;
using Galrinor.Android.Handy.Services;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Devices;
using static Galrinor.Shared.Global;
using Galrinor.Shared.Telephony;
using JFile = System.IO.File;
using File = Java.IO.File;
using Plugin.XamarinUtil.Logging;
using Application = Microsoft.Maui.Controls.Application;

namespace Galrinor.Droid
{
    public class ApplicationService : IApplicationService
    {
        /// <summary>
        /// Chat notifications are switched off before the activity and its task are removed, and
        /// the MAUI application quits last.
        /// </summary>
        public void Exit()
        {
            // Chat Service Off
            new ChatNotificationService().Off();

            Microsoft.Maui.ApplicationModel.Platform.CurrentActivity.FinishAndRemoveTask();
            Application.Current.Quit();
        }

        public void Restart()
        {
            // The alarm is scheduled before Exit so that MainActivity is relaunched after the
            // process quits.
            var context = global::Android.App.Application.Context;
            var intent = new Intent(context, typeof(MainActivity));
            var pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);

            var alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);
            if (alarmManager != null)
            {
                // Fires three seconds after now, in Unix milliseconds. For example, 1,000,000
                // becomes 1,003,000, matching RtcWakeup, which uses wall-clock time.
                long milliseconds = DateTimeOffset.UtcNow.AddMilliseconds(3000).ToUnixTimeMilliseconds();
                if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M)
                {
                    // From M on, the exact-while-idle variant keeps Doze from deferring the
                    // relaunch. KitKat through Lollipop use SetExact, and older versions use Set.
                    alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, milliseconds, pendingIntent);
                }
                else if (global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Kitkat)
                {
                    alarmManager.SetExact(AlarmType.RtcWakeup, milliseconds, pendingIntent);
                }
                else
                {
                    alarmManager.Set(AlarmType.RtcWakeup, milliseconds, pendingIntent);
                }
            }

            Exit();
        }

        public void Reboot()
        {
            try
            {
                // The log flush is best effort. A failure here must not prevent the reboot.
                EventLogger.Flush();
            }
            catch
            {
            }

            // A true result means MainActivity handled the reboot itself. Otherwise the app falls
            // back to relaunching itself through Restart.
            if (MainActivity.Reboot())
            {
                return;
            }

            Restart();
        }

        public bool SetExclusiveMode(bool isExclusive)
        {
            return MainActivity.SetExclusiveMode(isExclusive);
        }

        public void ClearDeviceOwner()
        {
            MainActivity.ClearDeviceOwner();
        }

        public void ExecuteFirmwareUpdate()
        {
            MainActivity.StartFirmwareUpdateApp();
        }

        public void ExecuteWifiSetting()
        {
            MainActivity.StartWifiSettingApp();
        }

        public void ExecuteBluetoothSetting()
        {
            MainActivity.StartBluetoothSettingApp();
        }

        public void ExecuteBatterySetting()
        {
            MainActivity.StartBatterySettingApp();
        }

        public void ExecuteMobileNetworkSetting()
        {
            MainActivity.StartMobileNetworkSettingApp();
        }

        public void ExecuteFileManagerSetting()
        {
            MainActivity.StartFileManagerApp();
        }

        public void ExecuteUsbModeSetting()
        {
            MainActivity.StartUsbModeChooser();
        }

        public void ExecuteKeyBoardSetting()
        {
            MainActivity.StartKeyBoardSettingApp();
        }

        public void ExecuteDisplaySetting()
        {
            MainActivity.StartDisplaySettingApp();
        }

        public void StartupOnBluetoothPtt()
        {
            MainActivity.StartupOnBluetoothPtt();
        }

        public void ExecuteAppManualUpdate()
        {
            MainActivity.ExecuteAppManualUpdate();
        }
        public void ExecuteAppModeChange()
        {
        }
        public void ExecuteAppAutoUpdate()
        {
            MainActivity.StartAutoUpdate();
        }

        public void SetDeveloperMode(bool enabled)
        {
            MainActivity.SetDeveloperMode(enabled);
        }

        public bool SuspendAppMonitor()
        {
            // Passes true to StartAppMonitor and returns whatever that call reports.
            return MainActivity.StartAppMonitor(true);
        }

        public void HideKeyboard(IEntryController entry)
        {
            var inputMethodManager = MainActivity.GetCurrent().GetSystemService(Context.InputMethodService) as global::Android.Views.InputMethods.InputMethodManager;

            if (inputMethodManager != null)
            {
                // The token is null when nothing has focus. SendCompleted runs on the entry in
                // either case.
                var binder = MainActivity.GetCurrent().CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(binder, global::Android.Views.InputMethods.HideSoftInputFlags.None);
            }
            entry.SendCompleted();
        }

        public void ShowIncomingDialog(string telno, CancellationToken ct)
        {
            var context = global::Android.App.Application.Context;

            // The activity is started on the UI thread by sending a pending intent. CancelCurrent
            // discards any earlier pending intent for this request code and replaces its extras.
            Application.Current.Dispatcher.Dispatch(() =>
            {
                try
                {
                    var intent = new Intent(context, typeof(IncomingDialogActivity));
                    intent.PutExtra("title", "着信");
                    intent.PutExtra("body", telno);

                    var pendingIntent = PendingIntent.GetActivity(
                        context, 0, intent,
                        PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);

                    pendingIntent.Send();
                }
                catch
                {
                }
            });

            // This runs right after the dispatch is queued, without waiting for the dialog. The
            // value 3*60*1000 is 180,000 ms, three minutes.
            WakeLockManager.GetWakeLock(3 * 60 * 1000);
        }

        public async Task<string> ConvertFileAsync(string inputPath, Action<int, int> onProgress = null)
        {
            try
            {
                var inputFile = new File(inputPath);
                // The output sits beside the input with "_conv" before the extension, for example
                // clip.mp4 becomes clip_conv.mp4; every ".mp4" in the path is replaced, not only
                // the last.
                // A path with no ".mp4" gets "_conv.mp4" in place of its own extension.
                var convPath = inputFile.CanonicalPath.Replace(".mp4", "_conv.mp4");
                var outputFile = new File(convPath == inputFile.CanonicalPath ? System.IO.Path.ChangeExtension(convPath, null) + "_conv.mp4" : convPath);
                // The path is copied into a new string before the Java File wrappers are disposed.
                var ouputFilePath = string.Copy(outputFile.Path);
                inputFile.Dispose();
                outputFile.Dispose();

                // The transcoder's progress fraction is reported as a percentage out of 100. For
                // example, 0.425 becomes (42, 100), because the cast truncates.
                var stream = await DependencyService.Get<IVideoTranscoder>().TranscodeVideoAsync(inputPath, (progress) =>
                {
                    onProgress?.Invoke((int)(progress * 100), 100);
                });

                // File.Create overwrites any existing output file.
                using (var fileStream = JFile.Create(ouputFilePath))
                {
                    // Rewinds the result so the copy starts at its first byte. This requires the
                    // returned stream to be seekable.
                    stream.Seek(0, System.IO.SeekOrigin.Begin);
                    stream.CopyTo(fileStream);
                }

                stream?.Dispose();
                return ouputFilePath;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            // Reached only after an exception. The caller gets the untouched input path back, so a
            // failed conversion looks like "no conversion".
            return inputPath;
        }

        public void ExecuteAppLaunch(Plugin.Galrinor.Models.Launcher.LauncherSetttig setting)
        {
            try
            {
                if (setting == null)
                {
                    return;
                }

                var context = MainActivity.GetCurrent();
                var intent = new Intent();
                // Camera and Gallery target fixed package and class names. Any type not listed
                // leaves an empty intent, and the exception from starting it is swallowed below.
                switch ((Plugin.Galrinor.Models.Launcher.ApplicationType)setting.LaunchApplicationType)
                {
                    case Plugin.Galrinor.Models.Launcher.ApplicationType.Camera:
                        // クラス名以下を変更する場合はその旨を通知する
                        intent.SetClassName("org.codeaurora.snapcam", "com.android.camera.CameraLauncher");
                        break;
                    case Plugin.Galrinor.Models.Launcher.ApplicationType.Gallery:
                        // クラス名以下を変更する場合はその旨を通知する
                        intent.SetClassName("org.codeaurora.gallery", "com.android.gallery3d.app.GalleryActivity");
                        break;
                    case Plugin.Galrinor.Models.Launcher.ApplicationType.Browser:
                        if (!string.IsNullOrEmpty(setting.RequestUrl))
                        {
                            // With a URL, a VIEW intent opens it in the default handler. Without
                            // one, a fixed browser component is launched instead.
                            intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(setting.RequestUrl));
                            intent.AddFlags(ActivityFlags.NewTask);
                        }
                        else
                        {
                            intent.SetClassName("com.android.chrome", "com.google.android.apps.chrome.Main");
                        }
                        break;
                    case Plugin.Galrinor.Models.Launcher.ApplicationType.User:
                        if (string.IsNullOrEmpty(setting.ClassName))
                        {
                            // This returns null for a package with no launcher entry, which the
                            // check after the switch guards against.
                            intent = MainActivity.GetCurrent().PackageManager.GetLaunchIntentForPackage(setting.PackageName);
                        }
                        else
                        {
                            intent.SetClassName(setting.PackageName, setting.ClassName);
                        }
                        break;
                }
                if (intent != null)
                {
                    context.StartActivity(intent);
                }
            }
            catch
            {
            }
        }

        public string LoadImei()
        {
            string deviceID = Settings.DeviceId;
            try
            {
                // The stored Settings.DeviceId is returned only if this lookup throws.
                deviceID = MainActivity.GetCurrent().GetGalrinorDeviceId();
            }
            catch
            { 
            }
            return deviceID;
        }

        public bool SetBatteryProtection(BatteryProtectionMode mode)
        {
            try
            {
                // Sends a broadcast with a custom action and a boolean "enabled" extra. A true
                // result means only that the broadcast was sent, not that any receiver acted on
                // it.
                var intent = new Intent("android.settings.SEND_PROTECTION_MODE");
                intent.PutExtra("enabled", mode == BatteryProtectionMode.enable);
                MainActivity.GetCurrent().SendBroadcast(intent);
                return true;
            }
            catch
            {
            }
            return false;
        }

        public bool SetScreenOffTimeout(int ms)
        {
            // Without permission to write system settings, or if the write throws, the result is
            // false.
            if (AndroidSystemSetting.CanWrite())
            {
                try
                {
                    AndroidSystemSetting.SetScreenOffTimeout(ms);
                    return true;
                }
                catch
                {
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        public void SetFirmwareUpdate(int mode)
        {
            // Only the Disable value stops the updater. Every other mode value starts it.
            if (mode == (int)FirmwareUpdateMode.Disable)
            {
                FirmwareUpdater.GetInstance().Stop();
            }
            else
            {
                FirmwareUpdater.GetInstance().Start();
            }
        }

        public void SetAutoAppUpdate(int mode)
        {
            // As above, every mode other than Disable starts the auto-updater.
            if (mode == (int)AutoAppUpdateMode.Disable)
            {
                AutoAppUpdater.GetInstance().Stop();
            }
            else
            {
                AutoAppUpdater.GetInstance().Start();
            }
        }

        public void SetAutoReboot(int mode)
        {
            // As above, every mode other than Disable starts the auto-rebooter.
            if (mode == (int)AutoRebootMode.Disable)
            {
                AutoRebooter.GetInstance().Stop();
            }
            else
            {
                AutoRebooter.GetInstance().Start();
            }
        }

        public bool SetUsbPowerMode(UsbPowerMode mode)
        {
            return false;
        }

        public bool SetStatusBarEnabled(bool enabled)
        {
            return MainActivity.SetStatusBarEnabled(enabled);
        }

        public void SetApplicationHidden(string packageName, bool isHidden)
        {
        }

        public bool SetWakeOnKeySetting(bool enable)
        {
            return false;
        }

        public int GetAirplaneMode()
        {
            return AndroidSystemSetting.GetAirplaneMode();
        }

        public void OpenSimMenu()
        {
            var mainActivity = MainActivity.GetCurrent();
            var intent = new Intent();
            intent.SetAction("android.settings.MANAGE_ALL_SIM_PROFILES_SETTINGS");
            // NewTask is added, and exceptions from StartActivity are not caught here.
            intent.AddFlags(global::Android.Content.ActivityFlags.NewTask);
            mainActivity.StartActivity(intent);
        }

        public void SetDefaultDataSubId(int subId)
        {
        }

        public int GetDefaultDataSubscriptionId()
        {
            return 0;
        }

        public System.Collections.Generic.List<SubscriptionInfo> GetAllActiveSubscriptionInfoList()
        {
            return new System.Collections.Generic.List<SubscriptionInfo>();
        }

        public bool IsPackageInstalled(string packageName)
        {
            return false;
        }

        public bool IsPackageIsOwner(string packageName)
        {
            return false;
        }

        public bool IsPackageIsAdmin(string packageName, string adminReceiver)
        {
            return false;
        }

        public void RequestDeviceAdminPackage(string packageName, string adminReceiver)
        {
        }

        public void RequestDeviceOwnerPackage(string packageName, string adminReceiver)
        {
        }

        public void DownloadPackage(string url, string fileName)
        {
        }

        public void StartPackage(string packageName)
        {
        }
    }
}
