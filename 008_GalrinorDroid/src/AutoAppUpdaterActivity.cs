/*
 * Shows a countdown dialog inherited from CountDownActivity, then installs the APK whose path
 * arrives in the launching intent's extras. Static events are raised before and after the update.
 * After the countdown, ExecAfterCountDown passes the file and a pending intent to
 * AppUpdater.AppAutoInstall. The installer's result returns to this single-instance activity
 * through OnNewIntent, which logs the status, raises AfterAutoAppUpdate and ends the task. If
 * starting the install throws, the after event is raised at once and the error is logged.
 */
using System;

using Android.App;
using Android.App.Admin;
using Android.Content;
using Android.Content.PM;
using Android.OS;

using AndroidX.AppCompat.App;

using Plugin.XamarinUtil.Logging;

using Galrinor.Android.Handy;
using Galrinor.Shared.Resx;

namespace Galrinor.Droid
{
    [Activity(
      Name = "jp.renvero.imesh.type.m.AppUpdaterActivity",
      Theme = "@style/Theme.Translucent",
      LaunchMode = global::Android.Content.PM.LaunchMode.SingleInstance)]
    public class AutoAppUpdaterActivity : CountDownActivity
    {
        /// <summary>
        /// A custom action that marks intents carrying the installer's result, so that OnNewIntent
        /// can tell them apart from other intents.
        /// </summary>
        private const string PACKAGE_INSTALLED_ACTION = "jp.renvero.imesh.type.m.appupdate.SESSION_API_PACKAGE_INSTALLED";
        private string _apkFile;

        /// <summary>
        /// These events are static, so subscribers are shared by every instance.
        /// BeforeAutoAppUpdate fires before the install starts. AfterAutoAppUpdate fires after a
        /// result arrives or the start fails.
        /// </summary>
        public static event EventHandler BeforeAutoAppUpdate;
        public static event EventHandler AfterAutoAppUpdate;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // This is set before base.OnCreate runs, and the {0} placeholder is left in the format
            // string.
            base.reqMessage = AppResources.CountDown_Message_App + " ({0})";

            // The APK path is read from the launching intent and kept for ExecAfterCountDown.
            _apkFile = this.Intent.Extras.GetString("AppAutoUpdater.APK_FILE");

            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// カウントダウンダイアログが完了した後の処理
        /// </summary>
        protected override void ExecAfterCountDown()
        {
            try
            {
                base.isFinishOnDismiss = false; // setupOnNewIntentで停止時にfinishさせる
                BeforeAutoAppUpdate?.Invoke(this, new EventArgs());

                var intent = new Intent(this, typeof(AutoAppUpdaterActivity));
                intent.SetAction(PACKAGE_INSTALLED_ACTION);
                // The install result is delivered back to this activity through OnNewIntent, since
                // SingleInstance reuses the running instance. CancelCurrent replaces any earlier
                // pending intent for the same action, and Mutable lets the installer add its
                // status extras to it.
                var pendingIntent = PendingIntent.GetActivity(
                    this,
                    0,
                    intent,
                    PendingIntentFlags.CancelCurrent | PendingIntentFlags.Mutable);

                // When this call returns, the install has not necessarily finished, because the
                // outcome arrives later in OnNewIntent.
                AppUpdater.AppAutoInstall(_apkFile, pendingIntent);
            }
            catch (Exception appEx)
            {
                base.isFinishOnDismiss = true; // setupOnNewIntentで停止時にfinishさせる
                // No install result will arrive through OnNewIntent after a failed start, so the
                // after event is raised here.
                AfterAutoAppUpdate?.Invoke(this, new EventArgs());
                EventLogger.LogError("iMESH", "SYSUPD AutoAppUpdaterActivity エラー：", appEx, false); //エラーログ出力
            }
        }

        /// <summary>
        /// OnNewIntent
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            var extras = intent.Extras;
            // Intents with any other action are ignored, and the activity stays open.
            if (PACKAGE_INSTALLED_ACTION.Equals(intent.Action))
            {
                // The installer's status code is cast to PackageInstallStatus. PendingUserAction
                // means the system is waiting for user confirmation, and here it is only logged.
                var status = (PackageInstallStatus)extras.GetInt(PackageInstaller.ExtraStatus);
                var message = extras.GetString(PackageInstaller.ExtraStatusMessage);
                switch (status)
                {
                    case PackageInstallStatus.PendingUserAction:
                        EventLogger.LogDebug("iMESH", "SYSUPD AutoAppUpdaterActivity アプリ自動更新未完了：権限なし");
                        break;
                    case PackageInstallStatus.Success:
                        EventLogger.LogDebug("iMESH", "SYSUPD AutoAppUpdaterActivity アプリ自動更新完了");
                        break;
                    case PackageInstallStatus.Failure:
                    case PackageInstallStatus.FailureAborted:
                    case PackageInstallStatus.FailureBlocked:
                    case PackageInstallStatus.FailureConflict:
                    case PackageInstallStatus.FailureIncompatible:
                    case PackageInstallStatus.FailureInvalid:
                    case PackageInstallStatus.FailureStorage:
                        // Only the listed failure statuses add the installer's message to the log.
                        // Unlisted statuses log just the status name.
                        EventLogger.LogDebug("iMESH", "SYSUPD AutoAppUpdaterActivity アプリ自動更新未完了：" + status.ToString() + ", " + message);
                        break;
                    default:
                        EventLogger.LogDebug("iMESH", "SYSUPD AutoAppUpdaterActivity アプリ自動更新未完了：" + status.ToString());
                        break;

                }

                // Every status, successful or not, ends by raising the after event and removing
                // the task.
                AfterAutoAppUpdate?.Invoke(this, new EventArgs());

                // アプリ更新完了
                FinishAndRemoveTask();
            }
        }
    }
}
