/*
 * Brings the app to the front when a call comes in while the foreground service runs. StartAsync
 * keeps the service and subscribes to Global.CallIncomming, and Stop undoes both. For each call
 * the handler checks the user setting and whether MainActivity is already running in the
 * foreground. Only when neither holds does it take a wake lock and start MainActivity.
 */
using System;
using Android.App;
using Android.Content;
using Plugin.Galrinor;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Droid.Services
{
    using Service = global::Android.App.Service;

    /// <summary>
    /// While the foreground service runs, an incoming call wakes the screen and brings the app to
    /// the front, unless Settings.NotBringToFrontAppAtIncoming says to leave it behind.
    /// </summary>
    internal class ForegroundServiceIncomingCallPlugin : IForegroundServicePlugin
    {
        /// <summary>
        /// Used as the context for starting the activity; it is null before StartAsync and after
        /// Stop.
        /// </summary>
        private Service _service;

        public void StartAsync(Service service)
        {
            _service = service;
            // Subscribing more than once would run the handler once per subscription, so
            // StartAsync and Stop are meant to be called in pairs.
            Global.CallIncomming += OnCallIncoming;
        }

        public void Stop(Service service)
        {
            Global.CallIncomming -= OnCallIncoming;
            _service = null;
        }

        private void OnCallIncoming(object sender, CallIncomingEventArgs e)
        {
            try
            {
                if (Settings.NotBringToFrontAppAtIncoming)
                {
                    return;
                }
                var current = MainActivity.GetCurrent();
                // When the activity is already running and the app is in the foreground, it is
                // already in front, so nothing is done.
                if (current != null && current.IsRunning() && MainActivity.IsApplicationInForeground())
                {
                    return;
                }
                // The screen is woken before the activity starts, so the user sees the call.
                WakeLockManager.GetWakeLock();
                // The application context is used when the service reference has already been
                // cleared.
                var context = (Context)_service ?? global::Android.App.Application.Context;
                var intent = new Intent(context, typeof(MainActivity));
                // NewTask is needed because the activity is started from a service rather than
                // from an activity. ReorderToFront brings an existing MainActivity to the front
                // instead of creating a second one.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ReorderToFront);
                context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                // The event is raised by the call code, so no exception from this handler is
                // allowed to reach it.
                EventLogger.LogError("iMESH", "ForegroundServiceIncomingCallPlugin.OnCallIncoming Failed.", ex, false);
            }
        }
    }
}
