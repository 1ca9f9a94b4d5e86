/*
 * Alerts the user to an incoming chat message. On either vibrates in manners mode or plays the
 * default notification sound through one static MediaPlayer. It then may open an alert dialog
 * activity and take a wake lock. The player is released when playback completes or when setup
 * throws, so a new sound starts only when none is playing. Off cancels a system notification by
 * the static id.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Util;
using Plugin.Galrinor.Audio;
using System;
using Galrinor.Android.Handy.Services;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Android.Graphics.Drawables;
using Path = System.IO.Path;
using Stream = Android.Media.Stream;

namespace Galrinor.Droid
{
    public class ChatNotificationService : IChatNotificationService
    {
        private static ChatNotificationService _instance;

        /// <summary>
        /// Lazily creates the instance on first call and returns the same one afterwards.
        /// </summary>
        public static ChatNotificationService GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ChatNotificationService();
            }

            return _instance;
        }

        public void Regist()
        {
        }

        private static int id = 0;
        private static MediaPlayer _player = null;
        private static int smallIcon = Resource.Drawable.notification_icon;

        public void On(string title, string body, string channelId, bool popup = true)
        {
            NotificationUtility.SetChatNotification(channelId);

            var context = global::Android.App.Application.Context;
            var notificationIntent = new Intent(context, typeof(MainActivity));
            notificationIntent.PutExtra("channelId", channelId);
            notificationIntent.AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            // Opens MainActivity with the channel id and is passed to the dialog below. Request
            // code 0 with UpdateCurrent means each call replaces the extras of the previous
            // pending intent.
            var alertPendingIntent = PendingIntent.GetActivity(context, 0, notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var notificationSound = RingtoneManager.GetDefaultUri(RingtoneType.Notification);


            try
            {
                if (CommonUtil.IsManners())
                {
                    long[] pattern = { 100, 150, 100, 150 };
                    ((Vibrator)context.GetSystemService(Context.VibratorService)).Vibrate(pattern, -1);
                }
                else if (_player == null || !_player.IsPlaying)
                {
                    float playerVolume = 1f;
                    int volmB = 0;
                    SoundSetting soundSetting = Global.UserAgent.AudioEffect.Sound;
                    if (soundSetting != null)
                    {
                        // Positive gains are clamped to 0, so the player volume never exceeds full
                        // scale.
                        volmB = (soundSetting.GainmB > 0) ? 0 : soundSetting.GainmB;
                    }
                    if (volmB != 0)
                    {
                        // GainmB / 100 turns the gain into decibels, and 10^(dB/20) turns that
                        // into linear amplitude. For example, -600 gives -6 dB, and 10^(-0.3) is
                        // about 0.50.
                        playerVolume = Convert.ToSingle(Math.Pow(10, (double)volmB / 100 / 20));
                    }

                    _player = new MediaPlayer();
                    _player.SetDataSource(context, notificationSound);
                    _player.SetAudioStreamType(Stream.Ring);
                    _player.SetVolume(playerVolume, playerVolume);
                    _player.Completion += MediaPlayer_Completion;
                    // Prepare runs synchronously and must finish before Start.
                    _player.Prepare();
                    _player.Start();
                }
            }
            catch
            {
                // Frees a player whose setup threw, so the next call builds a fresh one.
                if (_player != null)
                {
                    _player.Release();
                    _player = null;
                }
            }

            if (popup && !Settings.DrivingModeOn)
            {
                // Sends the dialog's PendingIntent on the UI dispatcher. Errors are swallowed, so
                // they never stop the wake-lock step.
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    try
                    {
                        var alertIntent = new Intent(context, typeof(AlertDialogActivity));
                        alertIntent.PutExtra("title", title);
                        alertIntent.PutExtra("body", body);
                        alertIntent.PutExtra("channelId", channelId);
                        alertIntent.PutExtra("pendingIntent", alertPendingIntent);
                        var idingIntent = PendingIntent.GetActivity(context, 0, alertIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                        idingIntent.Send();
                    }
                    catch { }
                    return;
                });
            }

            // When waking the screen on incoming messages is turned off, no wake lock is taken.
            if (Settings.NotScreenOnAtIncoming)
            {
                return;
            }
            WakeLockManager.GetWakeLock(10000);
        }

        public void Off()
        {
            var notificationManager = (NotificationManager)global::Android.App.Application.Context.GetSystemService(Context.NotificationService);
            // No shown code changes id, so this cancels notification 0.
            notificationManager.Cancel(id);
        }

        private void MediaPlayer_Completion(object sender, EventArgs e)
        {
            // Runs when playback ends. It releases the player, detaches the handler and clears the
            // static, so the next On creates a new player.
            _player.Release();
            _player.Completion -= MediaPlayer_Completion;
            _player = null;
        }
    }
}
