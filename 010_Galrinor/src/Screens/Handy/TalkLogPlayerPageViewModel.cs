/*
 * The view model of the talk log player page. It shows the log's header data and its speech texts,
 * and plays the recorded audio file through the shared ITalkLogPlayer. The player is fetched and
 * loaded only on the first play. After every play, a background loop raises the position
 * properties every 200 ms until playback stops, so the seek bar and time text follow the player.
 * The call-back action stops playback and opens the dial page, and Dispose stops and releases the
 * player.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Resx;

namespace Galrinor.Screens.Handy
{
    /// <summary>
    /// Playback of one talk log (TalkLogPlayerPage): "1" calls the peer back, "2" plays the
    /// recording (TalkLog.AudioFile) through ITalkLogPlayer, "3" pauses it; the seek bar follows
    /// the player while it plays.
    /// </summary>
    public class TalkLogPlayerPageViewModel : ViewModelBase, IDisposable
    {
        private readonly HistoryPageViewModel.TalkLogItem _log;
        private readonly Peer _peer;
        /// <summary>
        /// Stays null until the first successful Play. All the properties below fall back to 0 or
        /// false while it is null.
        /// </summary>
        private ITalkLogPlayer _player;
        /// <summary>
        /// Cancels the position loop of the previous Play when playback starts again, and on
        /// Dispose.
        /// </summary>
        private CancellationTokenSource _followCts;
        /// <summary>
        /// Set while the dial page is being opened. It keeps repeated taps from opening it twice
        /// and is reset by the callback passed to ShowDialPageByPeer.
        /// </summary>
        private bool _pageShowBlocking = false;

        public TalkLogPlayerPageViewModel(HistoryPageViewModel.TalkLogItem log, Peer peer)
        {
            _log = log;
            _peer = peer;
            // Each speech text becomes one row showing "Speaker: Text". The list is built once
            // here and never changes afterwards.
            Items = new ObservableCollection<SpeechItem>(log.TalkLog.SpeechTexts.Select(p => new SpeechItem { DisplayText = p.Speaker + ": " + p.Text }));
        }

        public ICommand MenuCommand { get; set; }

        public ImageSource ModeIcon => _log.ModeIcon;
        public string InfoTop => _log.InfoTop;
        public string InfoBottom => _log.InfoBottom;
        public string TalkDate => _log.TalkDate + " " + _log.TalkTime;
        public string PlayLabel => AppResources.TalkLogPlayerPage_Label_Play;
        public string PauseLabel => AppResources.TalkLogPlayerPage_Label_Pause;
        public ImageSource PlayBtn => ImageSource.FromResource("Galrinor.Images.phone.play.png", typeof(TalkLogPlayerPageViewModel));
        public ImageSource PauseBtn => ImageSource.FromResource("Galrinor.Images.phone.pause.png", typeof(TalkLogPlayerPageViewModel));

        public ObservableCollection<SpeechItem> Items { get; }
        public SpeechItem SelectedListItem { get; set; }
        /// <summary>
        /// When there are no speech texts, the list is shown as disabled.
        /// </summary>
        public bool IsSpeeechListEnabled => Items.Count > 0;
        public bool IsSpeeechListDisabled => !IsSpeeechListEnabled;

        public bool IsPlaying => _player?.IsPlaying == true;

        /// <summary>Length of the recording in seconds (0 before it is loaded).</summary>
        public double Duration => _player?.Duration ?? 0;

        /// <summary>Position in seconds; setting it seeks.</summary>
        public double CurrentTime
        {
            get { return _player?.CurrentTime ?? 0; }
            set
            {
                // Writes that differ from the player's position by 0.5 s or less are ignored, so
                // the seek bar echoing a position just read back does not cause a seek. Example:
                // the player is at 12.3 and the bar writes 12.5, a difference of 0.2, so nothing
                // happens; if the bar writes 30.0, the player seeks.
                if (_player != null && Math.Abs(_player.CurrentTime - value) > 0.5)
                {
                    _player.CurrentTime = value;
                    OnPropertyChanged(nameof(CurrentTimeText));
                }
            }
        }

        /// <summary>
        /// Example: at 75 s of a 200 s recording this reads "1:15 / 3:20".
        /// </summary>
        public string CurrentTimeText => TimeSpan.FromSeconds(CurrentTime).ToString(@"m\:ss") + " / " + TimeSpan.FromSeconds(Duration).ToString(@"m\:ss");

        /// <summary>
        /// A menu button's parameter ("1" call back, "2" play, "3" pause).
        /// </summary>
        public void OnMenu(object parameter)
        {
            // Any other parameter, including null, does nothing.
            switch (parameter as string)
            {
                case "1":
                    CallBack();
                    break;
                case "2":
                    Play();
                    break;
                case "3":
                    // Pausing ends the position loop on its next check of IsPlaying, and Notify
                    // updates the play state right away.
                    _player?.Pause();
                    Notify();
                    break;
            }
        }

        private void CallBack()
        {
            if (_pageShowBlocking) return;
            _pageShowBlocking = true;
            // Playback is stopped before dialing, so the recording does not keep playing during
            // the call.
            _player?.Stop();
            DialPageUtility.ShowDialPageByPeer(() => { _pageShowBlocking = false; }, _peer);
        }

        private void Play()
        {
            if (_player == null)
            {
                // Without a file on disk, the user gets a toast and no player is created, so the
                // next Play tries again.
                if (string.IsNullOrEmpty(_log.TalkLog.AudioFile) || !System.IO.File.Exists(_log.TalkLog.AudioFile))
                {
                    DependencyService.Get<IEntryAlertService>().ShowToast(AppResources.Msg_Call_Error, false);
                    return;
                }
                // ITalkLogPlayer is registered as one shared instance, so this page uses the same
                // player object as any other user of that interface.
                _player = DependencyService.Get<ITalkLogPlayer>();
                _player.Load(_log.TalkLog.AudioFile);
                // Duration is known only after loading, so the view is told to read it again.
                OnPropertyChanged(nameof(Duration));
            }
            _player.Play();
            Notify();

            // The seek bar and time follow the player until it stops.
            _followCts?.Cancel();
            // A new token for each play, so the previous loop stops when its own token is
            // cancelled.
            _followCts = new CancellationTokenSource();
            var token = _followCts.Token;
            Task.Run(async () =>
            {
                // The loop ends when playback stops (pause, stop or end of file) or when it is
                // cancelled. Its last step refreshes the play state, so the view also notices a
                // recording that ended by itself.
                while (!token.IsCancellationRequested && IsPlaying)
                {
                    await Task.Delay(200);
                    OnPropertyChanged(nameof(CurrentTime));
                    OnPropertyChanged(nameof(CurrentTimeText));
                }
                Notify();
            });
        }

        private void Notify()
        {
            OnPropertyChanged(nameof(IsPlaying));
            OnPropertyChanged(nameof(CurrentTime));
            OnPropertyChanged(nameof(CurrentTimeText));
        }

        public void Dispose()
        {
            // The loop is cancelled first, so it does not query a player that is being released.
            _followCts?.Cancel();
            if (_player != null)
            {
                try
                {
                    _player.Stop();
                    _player.Dispose();
                }
                catch (Exception ex)
                {
                    // Failures while releasing are only logged as warnings, so closing the page
                    // goes on.
                    EventLogger.LogWarn("iMESH", "TalkLogPlayerPageViewModel.Dispose: " + ex.Message);
                }
                // Cleared so that the player is not stopped or disposed a second time.
                _player = null;
            }
        }

        public class SpeechItem
        {
            public string DisplayText { get; set; }
            public Color BackgroundColor { get; set; } = Colors.Transparent;
        }
    }
}
