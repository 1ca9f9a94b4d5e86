/*
 * Runs an Android foreground service that keeps the app's background work alive. The static Start
 * stores the caller's setting, mobile id, geolocator flag and MLoca connection data in static
 * fields, then starts the service with an intent. OnStartCommand reads those fields, creates the
 * notification channels, posts the ongoing notification through StartForeground, starts the MLoca
 * uploads and starts each plugin from the setting. OnDestroy stops the plugins in the same order
 * and removes the notification. The static fields are the only link between Start and the service
 * instance, so Start must run before the system calls OnStartCommand.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Plugin.MLoca;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using MLocaMobile = Plugin.MLoca.Models.Mobile;
using IpEndpoint = Plugin.MLoca.MLocaApiClient.IpEndpoint;

namespace Galrinor.Droid.Services
{
    using Service = global::Android.App.Service;

    /// <summary>
    /// The foreground service that keeps the app alive: it posts its notification (as a location
    /// service when started with the geolocator enabled, so that the geolocator may run in the
    /// background), starts the MLoca uploads and runs each plugin of the setting from start to stop.
    /// </summary>
    [Service(Exported = false)]
    public class ForegroundService : Service
    {
        /// <summary>
        /// The same id is passed to StartForeground on every start, so a repeated start replaces
        /// the one ongoing notification instead of adding another. Android does not accept 0 as a
        /// foreground notification id.
        /// </summary>
        private const int NotificationId = 10000;

        /// <summary>
        /// These fields are static because the intent carries only an action. Start fills them
        /// before the system creates the instance that reads them in OnStartCommand.
        /// </summary>
        private static IForegroundServiceSetting _setting;
        private static string _mobileId;
        private static bool _isGeolocatorEnabled;
        private static IpEndpoint _mgateServer;
        private static MLocaMobile _mobile;
        /// <summary>
        /// Stays null until the first successful start and is reset in OnDestroy. While it is set,
        /// further start commands change nothing.
        /// </summary>
        private IForegroundServicePlugin[] _plugins;

        /// <summary>
        /// Tracks only the calls to Start and Stop. It does not ask the system whether the service
        /// is actually running.
        /// </summary>
        public static bool IsStarted { get; private set; }

        public static void Start(Context context, IForegroundServiceSetting setting, string mobileId, bool isGeolocatorEnabled,
            IpEndpoint mgateServer, MLocaMobile mobile)
        {
            _setting = setting;
            _mobileId = mobileId;
            _isGeolocatorEnabled = isGeolocatorEnabled;
            _mgateServer = mgateServer;
            _mobile = mobile;
            var intent = new Intent(context, typeof(ForegroundService));
            intent.SetAction(Constants.ACTION_START_FOREGROUND_SERVICE);
            // A service started this way must call StartForeground within a few seconds;
            // OnStartCommand does that on its main path.
            context.StartForegroundService(intent);
            // Set as soon as the start is requested, before the service has run OnStartCommand.
            IsStarted = true;
        }

        public static void Stop(Context context)
        {
            var intent = new Intent(context, typeof(ForegroundService));
            intent.SetAction(Constants.ACTION_STOP_FOREGROUND_SERVICE);
            // The action is set for symmetry only; StopService stops the service whatever the
            // intent's action is.
            context.StopService(intent);
            IsStarted = false;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Returning null means no client can bind; the service is controlled only through
            // start and stop.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A repeated start keeps the plugins already running.
            if (_plugins != null || _setting == null)
            {
                // Sticky asks the system to recreate the service after it kills it. On this path
                // nothing is posted and no plugin is started.
                return StartCommandResult.Sticky;
            }

            var manager = (NotificationManager)GetSystemService(NotificationService);
            // Channels must exist before a notification can be posted on them. Creating a channel
            // whose id already exists does not duplicate it.
            manager.CreateNotificationChannel(new NotificationChannel(Constants.FOREGROUND_SERVICE_NOTIFICATION_CHANNEL_ID, PackageName, NotificationImportance.Low));
            // The call and chat channels are created here as well, so that notifications posted on
            // those ids have a channel to go to.
            manager.CreateNotificationChannel(_setting.CreateCallNotificationChannel(Constants.CALL_NOTIFICATION_CHANNEL_ID));
            manager.CreateNotificationChannel(_setting.CreateChatNotificationChannel(Constants.CHAT_NOTIFICATION_CHANNEL_ID));

            var mainIntent = new Intent(this, _setting.MainActivityType);
            mainIntent.SetAction(Constants.ACTION_MAIN_ACTIVITY);
            var notification = new NotificationCompat.Builder(this, Constants.FOREGROUND_SERVICE_NOTIFICATION_CHANNEL_ID)
                .SetContentTitle(PackageName)
                .SetSmallIcon(_setting.NotificationSmallIcon)
                .SetContentIntent(PendingIntent.GetActivity(this, 0, mainIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable))
                .SetOngoing(true)
                .Build();
            if (_isGeolocatorEnabled)
            {
                // Starting with the location type is what lets the geolocator keep receiving
                // updates while the app is in the background.
                StartForeground(NotificationId, notification, global::Android.App.ForegroundService.TypeLocation);
            }
            else
            {
                StartForeground(NotificationId, notification);
            }

            // StartMLoca is async void and is not awaited, so the plugins below start without
            // waiting for MLoca. Its failures are logged inside it.
            StartMLoca();

            // Assigned before the loop, so a start command that arrives while the plugins are
            // starting already sees a non-null value and returns.
            _plugins = _setting.Plugins;
            foreach (var plugin in _plugins)
            {
                // One plugin failing must not keep the others from starting.
                try
                {
                    // StartAsync returns void, so this catch sees only exceptions thrown
                    // synchronously before the method returns.
                    plugin.StartAsync(this);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", $"ForegroundService {plugin.GetType().Name}.StartAsync Failed.", ex, false);
                }
            }
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            // Null when the service never reached the plugin start, for example when the setting
            // was missing; then there is nothing to stop.
            if (_plugins != null)
            {
                foreach (var plugin in _plugins)
                {
                    try
                    {
                        plugin.Stop(this);
                    }
                    catch (Exception ex)
                    {
                        EventLogger.LogError("iMESH", $"ForegroundService {plugin.GetType().Name}.Stop Failed.", ex, false);
                    }
                }
                // Cleared so that a later start of a new instance runs its plugins again.
                _plugins = null;
            }
            // Passing true also removes the ongoing notification.
            StopForeground(true);
            base.OnDestroy();
        }

        /// <summary>
        /// The MLoca uploads run under the service once a mobile is licensed.
        /// </summary>
        private static async void StartMLoca()
        {
            try
            {
                // Runs only when a mobile id is set, an account exists and MLoca is not already
                // running. A second start therefore does not restart the uploads.
                if (!string.IsNullOrEmpty(_mobileId) && Global.McAccount != null && !CrossMLoca.Current.IsRunning)
                {
                    await CrossMLoca.Current.StartAsync(Global.McAccount, _mobileId, _mgateServer, _mobile);
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError("iMESH", "ForegroundService CrossMLoca.Current.StartAsync Failed.", ex, false);
            }
        }
    }
}
