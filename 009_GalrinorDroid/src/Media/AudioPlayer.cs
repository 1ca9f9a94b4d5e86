/*
 * Plays one audio file at a time through Android's MediaPlayer and keeps Status and FilePath for
 * callers. Play with a path releases any earlier player, sets the speakerphone from the caller's
 * flag, and creates a new player. Completion, Stop and a failed creation all set the speakerphone
 * back to the stored setting. Pause and the parameterless Play act on whatever player currently
 * exists.
 */
using System;
using Android.Media;

namespace Galrinor.Droid.Media
{
    using App = global::Android.App.Application;

    public class AudioPlayer : Galrinor.Shared.IAudioPlayer
    {
        MediaPlayer _mediaPlayer;

        public void Play(string filePath, bool isPlaySilentMode)
        {
            // The completion handler is detached before release so the old player cannot report
            // completion for the new file.
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Completion -= MediaPlayer_Completion;
                _mediaPlayer.Stop();
                _mediaPlayer.Release();
                _mediaPlayer.Dispose();
            }

            var uri = global::Android.Net.Uri.Parse(filePath);

            // create MediaPlayer instance while specifying its playback mode.
            var audioManager = (AudioManager)App.Context.GetSystemService(global::Android.Content.Context.AudioService);
            audioManager.SpeakerphoneOn = isPlaySilentMode;
            // MediaPlayer.Create returns null when the file cannot be opened or prepared.
            _mediaPlayer = MediaPlayer.Create(App.Context, uri);
            // On failure, FilePath keeps the previous value and _mediaPlayer stays null, so
            // Progress reports 0.
            if (_mediaPlayer == null)
            {
                audioManager.SpeakerphoneOn = Galrinor.Shared.Data.Local.Settings.SpeakerphoneOn;
                Status = Galrinor.Shared.AudioPlayStatus.Stopped;
                return;
            }
            _mediaPlayer.Completion += MediaPlayer_Completion;
            _mediaPlayer.Start();
            FilePath = filePath;
            Status = Galrinor.Shared.AudioPlayStatus.Playing;
        }
        private void MediaPlayer_Completion(object sender, EventArgs e)
        {
            Status = Galrinor.Shared.AudioPlayStatus.Stopped;

            var audioManager = (global::Android.Media.AudioManager)App.Context.GetSystemService(global::Android.Content.Context.AudioService);
            audioManager.SpeakerphoneOn = Galrinor.Shared.Data.Local.Settings.SpeakerphoneOn;

            OnFinishedPlaying?.Invoke();
        }

        public string FilePath { get; private set; }

        public float Progress
        {
            get
            {
                if (_mediaPlayer == null) return 0;
                // Progress is position divided by duration in milliseconds; for example, 30000 /
                // 120000 gives 0.25.
                return Convert.ToSingle(_mediaPlayer.CurrentPosition) / Convert.ToSingle(_mediaPlayer.Duration);
            }
        }

        public Galrinor.Shared.AudioPlayStatus Status { get; private set; }

        public Action OnFinishedPlaying { get; set; }

        /// <summary>
        /// Stop leaves the player created; Prepare puts it back into a state where Play can start
        /// again from the beginning.
        /// </summary>
        public void Stop()
        {
            Status = Galrinor.Shared.AudioPlayStatus.Stopped;

            var audioManager = (global::Android.Media.AudioManager)App.Context.GetSystemService(global::Android.Content.Context.AudioService);
            audioManager.SpeakerphoneOn = Galrinor.Shared.Data.Local.Settings.SpeakerphoneOn;

            _mediaPlayer?.Stop();
            // A stopped MediaPlayer must be prepared again before Start; this synchronous Prepare
            // blocks until that is done.
            _mediaPlayer?.Prepare();
        }

        public void Pause()
        {
            Status = Galrinor.Shared.AudioPlayStatus.Paused;
            _mediaPlayer?.Pause();
        }

        /// <summary>
        /// This resumes after Pause or restarts after Stop. Unlike the path overload, it leaves the
        /// speakerphone setting as it is.
        /// </summary>
        public void Play()
        {
            Status = Galrinor.Shared.AudioPlayStatus.Playing;
            _mediaPlayer?.Start();
        }
    }
}
