/*
 * Contracts for configuring a foreground service: a setting supplies plugins, the main activity
 * type, a small notification icon and call and chat channel factories. Each plugin receives the
 * running Android Service when started and stopped.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;

namespace Galrinor.Droid.Services
{
    public interface IForegroundServiceSetting
    {
        IForegroundServicePlugin[] Plugins
        {
            get;
        }

        Type MainActivityType
        {
            get;
        }

        int NotificationSmallIcon
        {
            get;
        }

        NotificationChannel CreateCallNotificationChannel(string channelId);
        NotificationChannel CreateChatNotificationChannel(string channelId);
    }

    public interface IForegroundServicePlugin
    {
        void StartAsync(Service service);

        void Stop(Service service);
    }
}
