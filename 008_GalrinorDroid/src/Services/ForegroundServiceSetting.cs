/*
 * Supplies the Android-specific settings a foreground service reads: the activity type, the small
 * notification icon, call and chat notification channels, and the plugin list. One shared instance
 * comes from GetInstance, and each channel factory builds a new high-importance channel with the
 * default notification sound and a short double vibration.
 */
using Android.App;
using Android.Media;
using Plugin.Galrinor;
using System;
using Galrinor.Android.Handy.Services;

namespace Galrinor.Droid.Services
{
	internal class ForegroundServiceSetting : IForegroundServiceSetting
	{
		private static ForegroundServiceSetting _instance;
		private ForegroundServiceSetting() { }
		/// <summary>
		/// Creates the instance on the first call and returns that same object on later calls.
		/// </summary>
		public static ForegroundServiceSetting GetInstance()
		{
			if (_instance == null)
			{
				_instance = new ForegroundServiceSetting();
			}
			return _instance;
		}

		public Type MainActivityType
		{
			get { return typeof(MainActivity); }
		}

		public int NotificationSmallIcon
		{
			get { return Resource.Drawable.notify; }
		}

		public NotificationChannel CreateCallNotificationChannel(string channelId)
		{
			var nc = new NotificationChannel("CallNotification", Shared.Resx.AppResources.NotificationChannel_Name_Call, NotificationImportance.High);
			AudioAttributes aa = new AudioAttributes.Builder()
				.SetUsage(AudioUsageKind.Notification)
				.Build();

			var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
			nc.SetSound(uri, aa);

			// Android reads this as alternating off and on times in milliseconds: wait 100,
			// vibrate 150, wait 100, vibrate 150.
			nc.SetVibrationPattern(new[] { 100L, 150L, 100L, 150L });
			return nc;
		}

		public NotificationChannel CreateChatNotificationChannel(string channelId)
		{
			var nc = new NotificationChannel("ChatNotification", Shared.Resx.AppResources.NotificationChannel_Name_Chat, NotificationImportance.High);
			AudioAttributes aa = new AudioAttributes.Builder()
				.SetUsage(AudioUsageKind.Notification)
				.Build();

			var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
			nc.SetSound(uri, aa);

			nc.SetVibrationPattern(new[] { 100L, 150L, 100L, 150L });
			return nc;
		}

		public IForegroundServicePlugin[] Plugins
		{
			get
			{
				// Each read builds new plugin objects in this order, so callers get a fresh array
				// every time.
				var list = new System.Collections.Generic.List<IForegroundServicePlugin>();
				list.Add(new ForegroundServicePttDevicePlugin());
				list.Add(new ForegroundServiceIncomingCallPlugin());
				list.Add(new ForegroundServiceMultiProfileSimPlugin());
				return list.ToArray();
			}
		}
	}
}
