using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using XHUD;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Droid.Services;
using Application = Android.App.Application;

namespace Galrinor.Droid
{
    /// <summary>
    /// The progress overlay, over XHUD.
    /// </summary>
    public class HUDProvider : IHUDProvider
    {
        public void ShowProgress()
        {
            HUD.Show(null);
        }

        public void ShowProgress(string message)
        {
            HUD.Show(message);
        }

        public void Dismiss()
        {
            HUD.Dismiss();
        }
    }

    /// <summary>
    /// Rings the default ringtone in a loop, and vibrates when incoming vibration is on, until Stop.
    /// </summary>
    public class RingtoneService : IRingtoneService
    {
        private static readonly long[] VibrationPattern = { 0, 1000, 1000 };
        private static MediaPlayer _player;

        public void Play()
        {
            Stop();
            var context = Application.Context;
            _player = new MediaPlayer();
            _player.SetDataSource(context, RingtoneManager.GetDefaultUri(RingtoneType.Ringtone));
            _player.SetAudioStreamType(global::Android.Media.Stream.Ring);
            _player.Looping = true;
            _player.Prepare();
            _player.Start();
            if (Settings.IncommingVibrationEnable)
            {
                ((Vibrator)context.GetSystemService(Context.VibratorService)).Vibrate(VibrationPattern, 0);
            }
        }

        public void Stop()
        {
            if (_player != null)
            {
                _player.Stop();
                _player.Release();
                _player = null;
            }
            ((Vibrator)Application.Context.GetSystemService(Context.VibratorService)).Cancel();
        }
    }

    /// <summary>
    /// The app's language: the device's, until the app sets one.
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }

    /// <summary>
    /// The status bar, which only the device owner can hide (MainActivity.SetStatusBarEnabled).
    /// </summary>
    public class StatusBar : IStatusBar
    {
        public void Hide()
        {
            MainActivity.SetStatusBarEnabled(false);
        }

        public void Show()
        {
            MainActivity.SetStatusBarEnabled(true);
        }
    }

    /// <summary>
    /// Hands on the video for posting. The handset has no re-encoder here, so the video is posted as
    /// recorded.
    /// </summary>
    public class VideoTranscoder : IVideoTranscoder
    {
        public async Task<System.IO.Stream> TranscodeVideoAsync(string sourceVideoPath, Action<double> progress = null)
        {
            var output = new MemoryStream();
            using (var input = File.OpenRead(sourceVideoPath))
            {
                await input.CopyToAsync(output);
            }
            progress?.Invoke(1.0);
            output.Seek(0, SeekOrigin.Begin);
            return output;
        }
    }

    /// <summary>
    /// The address line Android's geocoder gives: the country first, then the parts from the largest
    /// to the smallest, separated by "、".
    /// </summary>
    public class PlacemarkPlatformSpecific : IPlacemarkPlatformSpecific
    {
        public string[] GetAddressLines(Plugin.XamarinUtil.Placemark placemark)
        {
            if (placemark == null)
            {
                return null;
            }
            var parts = new[] { placemark.CountryName, placemark.AdminArea, placemark.SubAdminArea, placemark.Locality,
                placemark.SubLocality, placemark.Thoroughfare, placemark.SubThoroughfare }
                .Where(p => !string.IsNullOrEmpty(p)).ToArray();
            return parts.Length == 0 ? new string[0] : new[] { string.Join("、", parts) };
        }
    }

    /// <summary>
    /// The call request notification; tapping it opens MainActivity with the caller's number and
    /// talk mode, which MainActivity.OnNewIntent sends on as "CallNotify".
    /// </summary>
    public class CallNotificationService : ICallNotificationService
    {
        private const int NotificationId = 20000;

        public void Regist()
        {
            var manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            manager.CreateNotificationChannel(ForegroundServiceSetting.GetInstance().CreateCallNotificationChannel(Constants.CALL_NOTIFICATION_CHANNEL_ID));
        }

        public void On(string title, string body, string incommingNo, string peerMode)
        {
            var context = Application.Context;
            var intent = new Intent(context, typeof(MainActivity));
            intent.PutExtra(Constants.INCOMMING_NO_KEY, incommingNo);
            intent.PutExtra(Constants.PEER_MODE_KEY, peerMode);
            intent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            var notification = new NotificationCompat.Builder(context, Constants.CALL_NOTIFICATION_CHANNEL_ID)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetSmallIcon(ForegroundServiceSetting.GetInstance().NotificationSmallIcon)
                .SetContentIntent(PendingIntent.GetActivity(context, NotificationId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable))
                .SetAutoCancel(true)
                .Build();
            ((NotificationManager)context.GetSystemService(Context.NotificationService)).Notify(NotificationId, notification);
        }

        public void Off()
        {
            ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService)).Cancel(NotificationId);
        }
    }
}
