/*
 * Runs an aging test as an Android foreground service. A start action starts the shared
 * AgingTestRunner once and posts an ongoing notification that reopens MainActivity. A stop action
 * removes the service from the foreground and stops it, and OnDestroy then stops the runner. A
 * null intent, which Android passes when it restarts a sticky service, opens MainActivity instead
 * of touching the runner. Every path through OnStartCommand returns Sticky, so the system
 * recreates the service after killing it.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Media;
using Plugin.Galrinor.UserAgents;
using Plugin.XamarinUtil.Logging;
using Android.Views;
using AndroidX.Core.App;

namespace Galrinor.Droid
{
    using Service = global::Android.App.Service;

    [Service(Exported = false)]
    public class AgingTestService : Service
    {
        public const string ACTION_START_SERVICE = "AgingTestService.action.START_SERVICE";
        public const string ACTION_STOP_SERVICE = "AgingTestService.action.STOP_SERVICE";
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 1;

        /// <summary>
        /// Guards against a second start command on the same instance. It is set only after the
        /// runner and the notification are both up, and cleared by the stop action.
        /// </summary>
        private bool _isStarted;

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            EventLogger.LogStartMedhot("AgintTestService.OnStartCommand");

            if (intent == null)
            {
                var activityIntent = new Intent(this, typeof(MainActivity));
                activityIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.SingleTop | ActivityFlags.ClearTop);
                StartActivity(activityIntent);
            }
            else if (intent.Action.Equals(ACTION_START_SERVICE))
            {
                if (_isStarted)
                {
                    // A repeated start action returns here, so the runner is not started twice and
                    // the end-of-method log line is skipped.
                    return StartCommandResult.Sticky;
                }

                AgingTestRunner.GetInstance().Start();

                // This must follow the runner start. The service only becomes foreground once the
                // notification channel exists.
                RegisterForegroundService();

                _isStarted = true;
            }
            else if (intent.Action.Equals(ACTION_STOP_SERVICE))
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    // On O and later, Detach leaves the notification on screen but no longer tied
                    // to the service. Before O, passing true removes the notification.
                    StopForeground(StopForegroundFlags.Detach);
                }
                else
                {
                    StopForeground(true);
                }

                // StopSelf leads to OnDestroy, which is where the runner is actually stopped.
                StopSelf();

                _isStarted = false;
            }

            EventLogger.LogEndMedhot("AgintTestService.OnStartCommand");
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            EventLogger.LogStartMedhot("AgintTestService.OnDestroy");

            // Plugin停止
            AgingTestRunner.GetInstance().Stop();

            base.OnDestroy();
            EventLogger.LogEndMedhot("AgintTestService.OnDestroy");
        }

        private void RegisterForegroundService()
        {
            // This channel id must match chId below. On O and later the notification is shown only
            // if a channel with this id exists when StartForeground runs.
            var notification = new NotificationCompat.Builder(this, "AgintTestService")
                .SetContentTitle("iMESH")
                .SetContentIntent(BuildIntentToShowMainActivity())
                .SetOngoing(true)
                .Build();

            // Notification Channel
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var nManager = GetSystemService(Context.NotificationService) as NotificationManager;
                var chId = "AgintTestService";
                var nCh = nManager.GetNotificationChannel(chId);
                // The channel is created only on the first registration. Later calls reuse the
                // existing one and do not change its name or importance.
                if (nCh == null)
                {
                    nCh = new NotificationChannel(chId, "iMESH", NotificationImportance.Default);
                    nManager.CreateNotificationChannel(nCh);
                }
            }

            // 開始
            StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
        }

        private PendingIntent BuildIntentToShowMainActivity()
        {
            // アプリケーションを前面表示
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetAction("Galrinor.action.MAIN_ACTIVITY");
            notificationIntent.AddCategory("android.intent.category.LAUNCHER");
            // SetFlags replaces any flags already on the intent rather than adding to them.
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);

            // Request code 0 with UpdateCurrent reuses one pending intent across registrations and
            // refreshes its contents. Recent Android versions require a mutability flag such as
            // Immutable.
            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            return pendingIntent;
        }
    }
}
