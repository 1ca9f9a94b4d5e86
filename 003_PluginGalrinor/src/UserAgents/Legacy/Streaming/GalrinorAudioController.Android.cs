/*
 * Runs the Android audio side of a two-way voice session. A capture loop reads 160-sample chunks
 * from an AudioRecord, can gate them with voice activity detection, applies gain and feeds
 * _recordBuffer. A play loop takes PCM from _playBuffer, equalizes and gain-filters it, and writes
 * it to an AudioTrack. PlatformStart launches both loops under a static semaphore, PlatformStop
 * ends them through a shared cancellation token, and the loops coordinate through flags such as
 * _recordingOnCount, _startTalkingSoundCompleted and the recording and play switches. Alert sounds
 * are loaded from the app package, cached statically and played on reusable tracks, one at a time
 * under _alertsSync, while audio mode, speakerphone, routing and track volume are recomputed from
 * AudioManagerEx state. Initialize must run first, because most paths read _audioEffect without a
 * null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Media;
using Android.OS;
using Plugin.Galrinor;
using Plugin.Galrinor.Audio;
using Plugin.Galrinor.Audio.Filters;
using Plugin.Galrinor.Audio.Filters.BiQuad;
using Plugin.Galrinor.Audio.Operations;
using Plugin.Galrinor.Audio.Signals;
using Plugin.Galrinor.Cache;
using Plugin.XamarinUtil;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// Galrinor 音声入出力クラス
    /// </summary>
    internal partial class GalrinorAudioController : IAudioController, IDisposable
    {
        #region フィールド
        /// <summary>
        /// Keys into _memoryCache. Each cached value lives for three seconds, so the *Cache
        /// properties and SelectOutAudioDeviceType(true) can answer per audio chunk without
        /// querying the audio system every time.
        /// </summary>
        private const string _CACHE_KEY_HEADSET_PLUGGEDIN = "HEADSET_PLUGGEDIN";
        private const string _CACHE_KEY_WIRED_HEADSET_PLUGGEDIN = "WIRED_HEADSET_PLUGGEDIN";
        private const string _CACHE_KEY_SELECT_OUT_AUDIO_DEVICE_TYPE = "SelectOutAudioDeviceType";

        /// <summary>
        /// Flags of the outputs that are allowed, not the one in use; SelectOutAudioDeviceType
        /// picks from this set. With the default Speaker|Headset the result is Headset while any
        /// headset is plugged in and BuiltinSpeaker otherwise.
        /// </summary>
        private OutAudioDeviceType _outAudioDeviceType = OutAudioDeviceType.BuiltinSpeaker | OutAudioDeviceType.Headset;

        private MemoryCache _memoryCache = new MemoryCache();

        /// <summary>
        /// _audioTrackForAlertsSync guards the list of alert tracks. _alertsSync is an async gate
        /// that lets only one alert write at a time, and it lets PlatformStop wait for a running
        /// alert before releasing the tracks.
        /// </summary>
        private object _audioTrackForAlertsSync = new object();
        private SemaphoreSlim _alertsSync = new SemaphoreSlim(1, 1);
        private List<AudioTrackHelper> _audioTrackForAlerts = new List<AudioTrackHelper>();
        /// <summary>
        /// The session's voice track. ResetAudioTrackVolume, Dispose and PlatformStop use it under
        /// _audioTrackSync, and PlatformStop sets it back to null.
        /// </summary>
        private AudioTrackHelper _audioTrack;
        private AudioPlayBuffer _playBuffer;
        private AudioRecordBuffer _recordBuffer;
        private object _audioTrackSync = new object();

        private AudioRecordHelper _audioRecord;
        private object _audioRecordSync = new object();

        private AudioSetting _audioSetting;
        private AudioSetting _audioEffect;

        /// <summary>
        /// Created in PlatformStart and cancelled, disposed and nulled in PlatformStop. Its token
        /// ends the capture loop, the start-sound task and the play loop together.
        /// </summary>
        private CancellationTokenSource _recAndPlayProcCancellationTokenSource;

        /// <summary>
        /// Last ringer mode seen by the play loop. A change triggers ResetAudioTrackVolume, so
        /// switching to silent or vibrate mutes output that is not routed to the earpiece.
        /// </summary>
        private RingerMode _prevRingerMode = RingerMode.Normal;

        /// <summary>
        /// Optional play equalizer stages, rebuilt on every PlatformStart from _audioEffect.Play.
        /// Each stays null when McPlayEqualizerFilter is off or its band is not configured, and
        /// FilterPlayPcm skips null stages.
        /// </summary>
        private HighShelfFilter _playHighShelfFilter;
        private LowShelfFilter _playLowShelfFilter;
        private PeakFilter _playPeakFilter;

        /// <summary>
        /// Built once in PlatformInitialize from a packaged noise sample. It stays null when no
        /// noise reduction is configured or the sample fails to load.
        /// </summary>
        private SpectralSubtractor _spectralSubtractor;

        private VolumeFilter _recVolumeFilter = new VolumeFilter("録音音量調整");
        private VolumeFilter _playVolumeFilter = new VolumeFilter("再生音量調整");

        /// <summary>
        /// Format used for the next alert track. PlayAlertAsync overwrites these from a matching
        /// SoundFiles entry, so a file without an entry plays in whatever format the last matching
        /// file left here.
        /// </summary>
        private Android.Media.Encoding _enc = Android.Media.Encoding.Pcm16bit;
        private int _sampleRate = _SAMPLING_RATE;
        private ChannelOut _channel = ChannelOut.Mono;

        /// <summary>
        /// True between PlatformStart and PlatformStop. SetAudioManagerMode, PlatformSetRecording
        /// and PlatformSetBluetoothSco read it.
        /// </summary>
        private bool _isInCommunication;

        /// <summary>
        /// Number of pending record-start sounds. PlatformSetRecording(true) increments it and
        /// turning recording off clamps it to at most 1. The startup task in
        /// StartAudioRecordProcessAsync consumes one count per sound.
        /// </summary>
        private int _recordingOnCount;
        /// <summary>
        /// Set only after the session start sound has finished. Until then recording is not started
        /// and no record-start sound is played.
        /// </summary>
        private bool _startTalkingSoundCompleted;
        private bool _recordingOn;
        private SoundSetting _soundSetting;
        #endregion

        #region プロパティ
        /// <summary>
        /// 最大HAL準備待ち時間。
        /// デフォルト値は 1000(ms) 
        /// </summary>
        private long PlatformMaxWaitTimeHALComplete { get; set; } = 1000;
        #endregion

        #region 定数
        /// <summary>
        /// The voice path is mono 16-bit PCM at 8000 Hz, so a read of _REC_PCM_READ_SIZE (160
        /// samples) covers 160/8000 s = 20 ms, equal to _VAD_SAMPLE_MS. _MS_BYTES also serves as
        /// the 16-bit default sample width in AudioTrackHelper and as the divisor in
        /// PlatformRecordingDelay.
        /// </summary>
        private const int _SAMPLING_RATE = 8000;
        private const int _ONE_FRAME_SIZE = 2;
        private const int _MS_BYTES = 16;
        /// <summary>VAD処理サンプルサイズ(ms)</summary>
        private const int _VAD_SAMPLE_MS = 20;
        /// <summary>VAD未解析時の音声データ保存サイズ</summary>
        private const int _VAD_TEMPORARY_SIZE = 10;
        private const int _REC_PCM_READ_SIZE = 160;

        /// <summary>
        /// Static caches keyed by package filename, shared by all instances and never cleared.
        /// _sounds holds parsed WAV files and _soundFiles holds raw bytes.
        /// </summary>
        private static Dictionary<string, WaveFile> _sounds = new Dictionary<string, WaveFile>();
        private static Dictionary<string, byte[]> _soundFiles = new Dictionary<string, byte[]>();

        /// <summary>
        /// Static, so all instances share one alert gain filter; FilterAlertPcm sets its Gainmb
        /// before each use.
        /// </summary>
        private static VolumeFilter _alertVolumeFilter = new VolumeFilter("効果音音量調整");

        /// <summary>
        /// Static gate that serializes PlatformStart and PlatformStop across every controller
        /// instance, so a stop cannot tear down resources while a start is still building them.
        /// </summary>
        private static readonly System.Threading.SemaphoreSlim _semaphoreStartStopProc = new System.Threading.SemaphoreSlim(1, 1);
        #endregion

        #region イベント
        public event EventHandler<EventArgs> PlayBufferEmpty; //再生バッファが空になった時
        public event EventHandler<AudioEventArgs> AudioPlayed; //音声の再生が終わった時
        public event EventHandler<AudioEventArgs> AudioRecorded; //音声を録音した時
        public event EventHandler<EventArgs> RecordingOnChanged; //録音状態が変更された時
        public event EventHandler<EventArgs> PlayOnChanged; //再生状態が変更された時
        public event EventHandler<VadEventArgs> VadChanged; //発話/非発話で変化した時
        #endregion

        /// <summary>
        /// Wraps one AudioRecord together with the platform noise suppressor, echo canceler and
        /// gain control attached to its session. Read returns one fixed-size chunk as normalized
        /// floats. Release stops and frees the recorder and every attached effect, logging errors
        /// instead of throwing them.
        /// </summary>
        public class AudioRecordHelper
        {
            private AudioRecord _audioRecord;
            private Android.Media.Audiofx.NoiseSuppressor _ns;
            private short[] _readBuffer;

            private Android.Media.Audiofx.AcousticEchoCanceler _aec;
            private Android.Media.Audiofx.AutomaticGainControl _agc;

            /// <summary>
            /// readSize fixes the sample array that every Read reuses, so each call returns at most
            /// that many samples.
            /// </summary>
            public AudioRecordHelper(AudioRecord audioRecord, bool noiseSuppression, int readSize, bool echoCanceler = false,
                bool gainControl = false)
            {
                if (_audioRecord != null) { _audioRecord.Release(); _audioRecord = null; }
                _audioRecord = audioRecord;
                _readBuffer = new short[readSize];
                ReadSize = readSize;

#pragma warning disable CA1416
                // Each effect is created only when it is both requested and reported available. It
                // is bound to the recorder's audio session id, so it processes this recorder's
                // input.
                if (noiseSuppression && Android.Media.Audiofx.NoiseSuppressor.IsAvailable)//NS
                {
                    if (_ns != null) { _ns.Release(); _ns = null; }
                    _ns = Android.Media.Audiofx.NoiseSuppressor.Create(_audioRecord.AudioSessionId);
                    _ns.SetEnabled(true);
                }

                if (echoCanceler && Android.Media.Audiofx.AcousticEchoCanceler.IsAvailable)//AEC
                {
                    if (_aec != null) { _aec.Release(); _aec = null; }
                    _aec = Android.Media.Audiofx.AcousticEchoCanceler.Create(_audioRecord.AudioSessionId);
                    _aec.SetEnabled(true);
                }

                if (gainControl && Android.Media.Audiofx.AutomaticGainControl.IsAvailable)//AGC
                {
                    if (_agc != null) { _agc.Release(); _agc = null; }
                    _agc = Android.Media.Audiofx.AutomaticGainControl.Create(_audioRecord.AudioSessionId);
                    _agc.SetEnabled(true);
                }
#pragma warning restore CA1416
            }

            public AudioRecord Original { get { return _audioRecord; } }

            public int ReadSize { get; private set; }

            /// <summary>
            /// After Release these report Uninitialized and Stopped instead of throwing, so callers
            /// may still query a released helper.
            /// </summary>
            public State State { get { return _audioRecord?.State ?? State.Uninitialized; } }
            public RecordState RecordingState { get { return _audioRecord?.RecordingState ?? RecordState.Stopped; } }

            /// <summary>
            /// The capture loop calls this only after the session start sound has completed.
            /// </summary>
            public void StartRecording()
            {
                _audioRecord.StartRecording();
                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "Start Recording");
            }

            public void Stop()
            {
                _audioRecord.Stop();
                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "Stop Recording");
            }

            public DiscreteSignal Read()
            {
                // Blocks until up to ReadSize samples arrive. A positive count is scaled by
                // 1/short.MaxValue, so 16384 becomes about 0.5. Zero or a negative error code
                // yields null, which the capture loop skips.
                var ret = _audioRecord.Read(_readBuffer, 0, ReadSize);
                if (0 < ret)
                {
                    float[] tmp = new float[ret];
                    for (int i = 0; i < ret; i += 1)
                    {
                        tmp[i] = (float)_readBuffer[i] / (float)short.MaxValue;
                    }
                    return new DiscreteSignal(Original.SampleRate, tmp);
                }

                return null;
            }
            /// <summary>
            /// Releases the recorder, then the echo canceler, gain control and noise suppressor.
            /// Each step has its own try/finally, so one failure neither stops the rest nor leaves
            /// a stale reference.
            /// </summary>
            public void Release()
            {
                if (_audioRecord != null)
                {
                    try
                    {
#pragma warning disable CA1416
                        if (_audioRecord.RecordingState == RecordState.Recording) _audioRecord.Stop();
                        _audioRecord.Release();
                        _audioRecord.Dispose();
#pragma warning restore CA1416
                    }
                    catch (Exception e)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.AudioRecordHelper.Release() error.", e);
                    }
                    finally
                    {
                        _audioRecord = null;
                    }
                }

#pragma warning disable CA1416
                if (_aec != null)
                {
                    try { _aec.Release(); _aec.Dispose(); }
                    catch (Exception e) { Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.AudioRecordHelper.Release() error.", e); }
                    finally { _aec = null; }
                }

                if (_agc != null)
                {
                    try { _agc.Release(); _agc.Dispose(); }
                    catch (Exception e) { Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.AudioRecordHelper.Release() error.", e); }
                    finally { _agc = null; }
                }
#pragma warning restore CA1416

                if (_ns != null)
                {
                    try
                    {
#pragma warning disable CA1416
                        _ns.Dispose();
#pragma warning restore CA1416
                    }
                    catch (Exception e)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.AudioRecordHelper.Release() error.", e);
                    }
                    finally
                    {
                        _ns = null;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one AudioTrack and counts the frames written to it in _playPositionInFrames.
        /// Comparing that count with the playback head gives PlayingBytes, the output latency and
        /// play completion. It also pads writes with silence (warm-up, utterance tail, before
        /// pausing), routes output to a preferred device and can own an Equalizer on the track's
        /// session.
        /// </summary>
        private class AudioTrackHelper
        {
            /// <summary>
            /// Block of silence with one sample per unit of the size passed in. It is written for
            /// warm-up and before each Pause.
            /// </summary>
            private short[] _plusSound;

            private AudioTrack _audioTrack;
            /// <summary>
            /// Frames handed to the track since the last Play or Pause. It changes only through
            /// Interlocked calls, and Play and Pause reset it to zero.
            /// </summary>
            private long _playPositionInFrames;
            private int _frameSize;
            private bool _warmupEnabled;
            private bool _outDevicecSelected = false;
            private int _sampleSizeInBits;
            private bool _isPlayCompleted;
            private int _bufferSizeInFrames;
            private Android.Media.Audiofx.Equalizer _eq = null;
            private bool _warmupCompleted;
            private OutAudioDeviceType _outAudioDeviceType;
            private long _maxWaitHalCompleted;
            private bool _useRemoteSubmix;
            private AudioDeviceInfo _selectedOutDevice;

            /// <summary>
            /// The play loop sets this when the buffer first runs dry before playback has finished,
            /// and clears it whenever audio arrives. IsPlayCompleted measures its wait limits from
            /// this moment.
            /// </summary>
            public DateTime? WaitStartTimeHalComplete { get; set; }

            /// <summary>
            /// bufferSizeInFrames sizes the silence block and sets the step used for edge padding.
            /// The sample width starts at 16 bits and is changed only for 8-bit and float
            /// encodings.
            /// </summary>
            public AudioTrackHelper(AudioTrack audioTrack, int bufferSizeInFrames, bool warmupEnabled, bool useEqualizer, long maxWaitHalCompleted, bool useRemoteSubmix)
            {
                _audioTrack = audioTrack;
                _plusSound = new short[bufferSizeInFrames];
                _bufferSizeInFrames = bufferSizeInFrames;
                _maxWaitHalCompleted = maxWaitHalCompleted;
                _sampleSizeInBits = _MS_BYTES;

                switch (audioTrack.AudioFormat)
                {
                    case Android.Media.Encoding.Pcm8bit:
                        _sampleSizeInBits = 8;
                        break;
                    case Android.Media.Encoding.PcmFloat:
                        _sampleSizeInBits = 32;
                        break;
                }

                // Bytes per frame are the bits rounded up to whole bytes, times the channel count.
                // Pcm16bit mono gives (16+7)/8*1 = 2 and PcmFloat stereo gives (32+7)/8*2 = 8.
                _frameSize = (_sampleSizeInBits + 7) / 8 * audioTrack.ChannelCount;

                _warmupEnabled = warmupEnabled;

                if (useEqualizer)
                {
#pragma warning disable CA1416
                    // Priority 0 on the track's session. Without useEqualizer, _eq stays null and
                    // SetEqualizer does nothing.
                    _eq = new Android.Media.Audiofx.Equalizer(0, _audioTrack.AudioSessionId);
                    _eq.SetEnabled(true);
#pragma warning restore CA1416
                }

                _useRemoteSubmix = useRemoteSubmix;

            }

            public AudioTrack Original { get { return _audioTrack; } }

            public Android.Media.Stream StreamType { get { return _audioTrack.StreamType; } }

            public OutAudioDeviceType OutAudioDeviceType
            {
                get { return _outAudioDeviceType; }
                set
                {
                    // Changing the target forgets the preferred device, so the next WriteAsync
                    // runs ResetOutDevice again. Assigning the same value keeps the current
                    // routing.
                    if (_outAudioDeviceType != value)
                    {
                        _outAudioDeviceType = value;
                        _outDevicecSelected = false;
                        _selectedOutDevice = null;
                    }
                }
            }

            public PlayState PlayState
            {
                get { return _audioTrack.PlayState; }
            }

            public void SetVolume(float gain)
            {
                _audioTrack.SetVolume(gain);
            }

            public void SetEqualizer(PlatformEqualizerBands bandSetting)
            {
                if (_eq == null) return;

                // Walks every band the platform equalizer reports. A band missing from
                // bandSetting, or every band when bandSetting is null, is set to level 0, so no
                // level carries over from an earlier call.
                short numberOfBands = _eq.NumberOfBands;
                for (int i = 0; i < numberOfBands; i += 1)
                {
                    if (bandSetting != null)
                    {
                        var bandSet = bandSetting.Bands.FirstOrDefault(p => p.Index == i);
                        if (bandSet != null)
                        {
                            _eq.SetBandLevel((short)i, bandSet.Gain);
                        }
                        else
                        {
                            _eq.SetBandLevel((short)i, 0);
                        }
                    }
                    else
                    {
                        _eq.SetBandLevel((short)i, 0);
                    }
                }
            }

            /// <summary>
            /// Bytes written but not yet played: (frames written − playback head) × frame size,
            /// with the head taken as 0 on an uninitialized track. For example, 4000 frames written
            /// with the head at 3200 and 16-bit mono gives 800 × 2 = 1600.
            /// </summary>
            public long PlayingBytes => (Interlocked.Read(ref _playPositionInFrames) - (_audioTrack.State == AudioTrackState.Initialized ? _audioTrack.PlaybackHeadPosition : 0)) * _frameSize;

            public bool IsPlayCompleted()
            {
                long pp = PlayingBytes;
                // Any positive unplayed count other than exactly 2568 means playback is still
                // running. Zero, a negative value or that one value falls through to the checks
                // below.
                if (pp != 2568 && 0 < pp) return false;

                // Stays true until the next WriteAsync clears it.
                if (_isPlayCompleted) return true;

                // Compares the frames written with the frame position of the latest hardware
                // timestamp. Nothing left ahead of that position counts as finished.
                AudioTimestamp movement = new AudioTimestamp();
                _audioTrack.GetTimestamp(movement);
                var diff = Interlocked.Read(ref _playPositionInFrames) - movement.FramePosition;
                _isPlayCompleted = diff <= 0;
                // While the track still lags, the wait that began at WaitStartTimeHalComplete is
                // bounded. Past _maxWaitHalCompleted (1000 ms unless SetMaxWaitTimeHALComplete
                // changed it) playback is declared finished, and for the two listed remainders it
                // is declared finished after only 100 ms.
                if (!_isPlayCompleted && WaitStartTimeHalComplete.HasValue)
                {
                    DateTime now = DateTime.Now;
                    if ((now - WaitStartTimeHalComplete.Value).TotalMilliseconds > _maxWaitHalCompleted)//最大待ち時間を超えた
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "AudioTrackHelper.IsPlayCompleted Waittime is over.");
                        _isPlayCompleted = true;
                    }
                    else if (diff == 1520 || diff == 2804) //←IM560対応 食い残すとSOUNDのスピーカー出力で再生しなくなる  1520bits = 190Bytes
                    {
                        if ((now - WaitStartTimeHalComplete.Value).TotalMilliseconds > 100)//100msを超えたら食い残してしまったとみなす
                        {
                            Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "AudioTrackHelper.IsPlayCompleted Waittime is over for IM560 problem.");
                            _isPlayCompleted = true;
                        }
                    }
                }

                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", $"AudioTrackHelper.IsPlayCompleted = {_isPlayCompleted}");
                return _isPlayCompleted;
            }

            /// <summary>
            /// Resets the frame counter before flushing and starting, so PlayingBytes counts from
            /// zero for each playback. Does nothing on an uninitialized track.
            /// </summary>
            public void Play()
            {
                if (_audioTrack.State != AudioTrackState.Initialized) return;
                Interlocked.Exchange(ref _playPositionInFrames, 0);
                _audioTrack.Flush();
                _audioTrack.Play();
                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "AudioTrackHelper.Play()");
            }

            /// <summary>
            /// Writes a block of silence before pausing or stopping, then flushes unplayed data and
            /// zeroes the frame counter. stop chooses Stop over Pause.
            /// </summary>
            public void Pause(bool stop = false)
            {
                if (_audioTrack.State != AudioTrackState.Initialized) return;
                _audioTrack.Write(_plusSound, 0, _plusSound.Length);
                if (stop)
                    _audioTrack.Stop();
                else
                    _audioTrack.Pause();
                _audioTrack.Flush();
                Interlocked.Exchange(ref _playPositionInFrames, 0);
                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "AudioTrackHelper.Pause()");
            }

            /// <summary>
            /// With edge the track is first padded and paused through Pause(false), then stopped.
            /// Without edge it is stopped directly.
            /// </summary>
            public void Stop(bool edge = true)
            {
                if (_audioTrack.State != AudioTrackState.Initialized) return;
                if (edge) Pause(false);
                _audioTrack.Stop();
                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "AudioTrackHelper.Stop()");
            }

            /// <summary>
            /// Returns at once on an uninitialized track. Otherwise it clears the completion flag,
            /// performs the one-time warm-up and device routing, counts and writes the signal, and
            /// pads it when edge is set.
            /// </summary>
            public async Task WriteAsync(DiscreteSignal signal, bool edge = false)
            {
                if (_audioTrack.State != AudioTrackState.Initialized) return;
                _isPlayCompleted = false;

                // Warm-up silence is written once per helper, before the first write at position
                // 0. Later Play calls reset the position, but _warmupCompleted keeps the warm-up
                // from repeating.
                if (_warmupEnabled && _playPositionInFrames == 0 && !_warmupCompleted)
                {
                    Warmup();
                    _warmupCompleted = true;
                }

                if (!_outDevicecSelected) ResetOutDevice();

                // Counts frames from the sample count: at frame size 2, a 200-sample signal adds
                // 200*2/2 = 200 frames. The signal is then converted to bytes at the track's
                // sample width.
                Interlocked.Add(ref _playPositionInFrames, signal.Samples.Length * 2 / _frameSize);
                byte[] bytes = signal.ToBytes(_sampleSizeInBits);
                _audioTrack.Write(bytes, 0, bytes.Length);

                if (edge)
                {
                    // edge marks the end of an utterance. The written data is topped up with
                    // silence to the next multiple of _bufferSizeInFrames, then the method waits
                    // about the measured output latency before returning.
                    double latency = GetAudioOutLatency();
                    Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", $"Audio Out Latency {latency}ms");
                    // Distance to the next buffer boundary, which is 1 to _bufferSizeInFrames for
                    // a non-negative position. With size 640 and position 1000:
                    // (1000/640+1)*640−1000 = 2*640−1000 = 280 silent samples. A position of 1280,
                    // already on a boundary, gets a full 640.
                    long mod = Convert.ToInt32((_playPositionInFrames / _bufferSizeInFrames) + 1) * _bufferSizeInFrames - _playPositionInFrames;
                    if (0 < mod)
                    {
                        Interlocked.Add(ref _playPositionInFrames, mod * 2 / _frameSize);
                        short[] plus = new short[mod];
                        _audioTrack.Write(plus, 0, plus.Length);
                    }
                    if (0 < latency)
                        await Task.Delay(Convert.ToInt32(latency));
                }
            }

            private double GetAudioOutLatency()
            {
                AudioTimestamp timestamp = new AudioTimestamp();
                _audioTrack.GetTimestamp(timestamp);
                // Frames not yet past the hardware timestamp, converted to milliseconds; 800
                // frames at 8000 Hz give 100 ms. Zero or a negative value makes WriteAsync skip
                // the delay.
                return (double)(Interlocked.Read(ref _playPositionInFrames) - timestamp.FramePosition) / (double)_audioTrack.SampleRate * 1000.0;
            }

            /// <summary>
            /// Silence written ahead of the first audio and counted like data, so completion checks
            /// include it.
            /// </summary>
            private void Warmup()
            {
                if (_audioTrack.State != AudioTrackState.Initialized) return;
                Interlocked.Add(ref _playPositionInFrames, _plusSound.Length * 2 / _frameSize);
                _audioTrack.Write(_plusSound, 0, _plusSound.Length);
                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "AudioTrackHelper.Warmup()");
            }

            /// <summary>
            /// Picks a concrete device for the current OutAudioDeviceType: the first wired or USB
            /// headset, the built-in earpiece, or the built-in speaker. On API 31 and later, with
            /// remote submix requested and present, no device is forced.
            /// </summary>
            private void ResetOutDevice()
            {
                var adm = (AudioManager)Application.Context.GetSystemService(global::Android.Content.Context.AudioService);
                var selectOutDev = OutAudioDeviceType;
                var devs = adm.GetDevices(GetDevicesTargets.Outputs);
                AudioDeviceInfo device = null;

                if (selectOutDev == OutAudioDeviceType.Headset)
                {
                    device = devs.FirstOrDefault(p => p.Type == AudioDeviceType.WiredHeadphones || p.Type == AudioDeviceType.WiredHeadset || p.Type == AudioDeviceType.UsbHeadset);
                }
                else if (selectOutDev == OutAudioDeviceType.BuiltinEarpiece)
                {
                    device = devs.FirstOrDefault(p => p.Type == AudioDeviceType.BuiltinEarpiece);
                }
                else
                {
                    if (31 <= (int)(global::Android.OS.Build.VERSION.SdkInt) && _useRemoteSubmix && devs.Any(p => p.Type == AudioDeviceType.RemoteSubmix))
                    {
                        device = null;
                    }
                    else
                    {
                        device = devs.FirstOrDefault(p => p.Type == AudioDeviceType.BuiltinSpeaker);
                    }
                }

                // When no device is found or the preference is rejected, _outDevicecSelected stays
                // false and the lookup repeats on the next write.
                if (device != null)
                {
                    if (_audioTrack.SetPreferredDevice(device))
                    {
                        _selectedOutDevice = device;
                        _outDevicecSelected = true;
                        Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "出力先の優先デバイスを設定 成功 = " + device.Type.ToString() + ", " + device.ProductName);
                    }
                    else
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogWarn("GalrinorXamarinSDK", "出力先の優先デバイスを設定 失敗 = " + device.Type.ToString() + ", " + device.ProductName);
                    }
                }
            }

            /// <summary>
            /// Disposes the equalizer first, then drains a track that is not stopped with pause,
            /// flush and stop before releasing it. The helper must not be used afterwards.
            /// </summary>
            public void Release()
            {
                if (_eq != null)
                {
#pragma warning disable CA1416
                    _eq.Dispose();
                    _eq = null;
#pragma warning restore CA1416
                }

                if (_audioTrack.PlayState != PlayState.Stopped)
                {
                    _audioTrack.Pause();
                    _audioTrack.Flush();
                    _audioTrack.Stop();
                }
                _audioTrack.Release();
                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "AudioTrackHelper.Release()");
            }
        }

        #region Properties

        /// <summary>
        /// ヘッドセットが接続されているかどうか
        /// </summary>
        public bool HeadsetPluggedIn { get { return PlatformHeadsetPluggedIn; } }

        /// <summary>
        /// ヘッドセットが接続されているかどうか
        /// </summary>
        private bool PlatformHeadsetPluggedIn
        {
            get
            {
                // Always queries the live state and refreshes the three-second cache entry that
                // PlatformHeadsetPluggedInCache reads.
                var headsetPluggedIn = AudioManagerEx.HeadsetPluggedIn;
                _memoryCache.AddOrUpdate(_CACHE_KEY_HEADSET_PLUGGEDIN, (bool?)headsetPluggedIn, TimeSpan.FromSeconds(3));
                return headsetPluggedIn;
            }
        }

        /// <summary>
        /// ヘッドセットが接続されているかどうか
        /// </summary>
        private bool PlatformHeadsetPluggedInCache
        {
            get
            {
                // Returns the cached value while it is younger than three seconds. Otherwise it
                // falls back to the live query, which also refills the cache. The capture and play
                // loops use this form for every chunk.
                var headsetPluggedIn = _memoryCache.Get<bool?>(_CACHE_KEY_HEADSET_PLUGGEDIN);
                if (headsetPluggedIn == null) return PlatformHeadsetPluggedIn;
                return headsetPluggedIn.Value;
            }
        }

        /// <summary>
        /// 有線ヘッドセットが接続されているかどうか
        /// </summary>
        public bool WiredHeadsetPluggedIn { get { return PlatformWiredHeadsetPluggedIn; } }

        /// <summary>
        /// 有線ヘッドセットが接続されているかどうか
        /// </summary>
        private bool PlatformWiredHeadsetPluggedIn
        {
            get
            {
                // Live wired-headset query that also refreshes its three-second cache entry.
                var headsetPluggedIn = AudioManagerEx.WiredHeadsetPluggedIn;
                _memoryCache.AddOrUpdate(_CACHE_KEY_WIRED_HEADSET_PLUGGEDIN, (bool?)headsetPluggedIn, TimeSpan.FromSeconds(3));
                return headsetPluggedIn;
            }
        }

        /// <summary>
        /// 有線ヘッドセットが接続されているかどうか
        /// </summary>
        private bool PlatformWiredHeadsetPluggedInCache
        {
            get
            {
                // Cached wired-headset state, falling back to the live query once the entry has
                // expired.
                var headsetPluggedIn = _memoryCache.Get<bool?>(_CACHE_KEY_WIRED_HEADSET_PLUGGEDIN);
                if (headsetPluggedIn == null) return PlatformWiredHeadsetPluggedIn;
                return headsetPluggedIn.Value;
            }
        }

        /// <summary>
        /// 使用可能なBluetooth出力があるかどうか
        /// </summary>
        private bool HeadsetHasBluetoothSco { get { return AudioManagerEx.HeadsetHasBluetoothSco; } }

        /// <summary>
        /// 再生状態
        /// </summary>
        public bool PlayOn { get { return PlatformPlayOn; } }

        /// <summary>
        /// 再生中かどうか
        /// </summary>
        private bool PlatformPlayOn
        {
            get;
            set;
        }

        /// <summary>
        /// 録音状態
        /// </summary>
        public bool RecordingOn { get { return PlatformRecordingOn; } }

        /// <summary>
        /// 録音中かどうか
        /// </summary>
        private bool PlatformRecordingOn
        {
            get
            {
                return _recordingOn;
            }
            set
            {
                // RecordingOnChanged is raised only on a real change. Handler exceptions are
                // swallowed so they cannot break PlatformSetRecording or the loops.
                if (_recordingOn == value) return;

                _recordingOn = value;

                try
                {
                    RecordingOnChanged?.Invoke(this, new EventArgs());
                }
                catch { }
            }
        }

        /// <summary>
        /// 検出イベント状態
        /// </summary>
        public bool VadOn { get { return PlatformVadOn; } }

        /// <summary>
        /// VAD検出イベント処理するか
        /// </summary>
        private bool PlatformVadOn
        {
            get;
            set;
        }

        /// <summary>
        /// 録音遅延時間
        /// </summary>
        public int RecordingDelay { get { return PlatformRecordingDelay; } }

        /// <summary>
        /// 録音遅延時間
        /// </summary>
        private int PlatformRecordingDelay { get { return AudioRecord.GetMinBufferSize(_SAMPLING_RATE, ChannelIn.Mono, Android.Media.Encoding.Pcm16bit) / _MS_BYTES; } }
        #endregion

        #region IDisposable メンバー

        /// <summary>
        /// 資源解放
        /// </summary>
        public void Dispose()
        {
            // Releases the voice track, the recorder and all alert tracks, each under its own
            // lock. Unlike PlatformStop, it neither cancels the loops nor changes the audio mode.
            lock (_audioTrackSync)
            {
                if (_audioTrack != null) { _audioTrack.Release(); _audioTrack = null; }
            }

            lock (_audioRecordSync)
            {
                if (_audioRecord != null) { _audioRecord.Release(); _audioRecord = null; }
            }

            lock (_audioTrackForAlertsSync)
            {
                for (int i = 0; i < _audioTrackForAlerts.Count; i += 1)
                {
                    _audioTrackForAlerts[i].Release();
                    _audioTrackForAlerts[i] = null;
                }
                _audioTrackForAlerts.Clear();
            }
        }

        #endregion

        #region IAudioController メンバー

        public void StartPlay()
        {
            PlatformStartPlay();
        }

        public void StopPlay()
        {
            PlatformStopPlay();
        }

        public void StartRecord()
        {
            PlatformStartRecord();
        }

        public void StopRecord()
        {
            PlatformStopRecord();
        }

        public bool HasLoudnessEnhancer()
        {
            return PlatformHasLoudnessEnhancer();
        }

        public bool HasRecordGainControl()
        {
            return PlatformHasRecordGainControl();
        }

        private bool PlatformHasLoudnessEnhancer()
        {
#pragma warning disable CA1416
            // True as soon as any installed effect descriptor has the LoudnessEnhancer type.
            var audioEffectDescriptors = Android.Media.Audiofx.AudioEffect.QueryEffects();
            foreach (var desc in audioEffectDescriptors)
            {
                if (desc.Type.Equals(Android.Media.Audiofx.AudioEffect.EffectTypeLoudnessEnhancer))
                {
                    return true;
                }
            }
#pragma warning restore CA1416
            return false;
        }

        private bool PlatformHasRecordGainControl()
        {
            return Android.Media.Audiofx.AutomaticGainControl.IsAvailable;
        }

        /// <summary>
        /// 出力先を取得・設定する
        /// </summary>
        public OutAudioDeviceType OutAudioDeviceType
        {
            get
            {
                return _outAudioDeviceType;
            }
            set
            {
                // Only a real change re-applies the audio mode and, while playing, the track
                // volume and equalizer for the newly selected output.
                if (_outAudioDeviceType != value)
                {
                    _outAudioDeviceType = value;
                    OnPlatformOutAudioDeviceTypeChanged();
                }
            }
        }

        private void OnPlatformOutAudioDeviceTypeChanged()
        {
            SetAudioManagerMode();
            if (PlayOn)
            {
                ResetAudioTrackVolume(_audioEffect.Play);
            }
        }

        public void SetPlay(bool on)
        {
            PlatformSetPlay(on);
        }

        public void SetRecording(bool on)
        {
            PlatformSetRecording(on);
        }

        public void SetVad(bool on)
        {
            PlatformSetVad(on);
        }

        public void SetBluetoothSco(bool on)
        {
            PlatformSetBluetoothSco(on);
        }

        public bool GetHeadsetHasBluetoothSco()
        {
            return PlatformGetHeadsetHasBluetoothSco();
        }

        private void PlatformSetPlay(bool on)
        {
            PlatformPlayOn = on;
        }

        private void PlatformSetRecording(bool on)
        {
            // A repeated call with the current state changes nothing, so a start-sound request is
            // not counted twice.
            if (PlatformRecordingOn == on) return;

            if (on)
            {
                // A start-sound request is counted only inside a session whose start sound has
                // finished; requests made earlier are dropped.
                if (_isInCommunication && _startTalkingSoundCompleted)
                {
                    Interlocked.Increment(ref _recordingOnCount);
                }
            }
            else
            {
                // Turning recording off leaves at most one pending request, however often
                // recording was toggled on before.
                if (1 < _recordingOnCount)
                {
                    Interlocked.Exchange(ref _recordingOnCount, 1);
                }
            }
            PlatformRecordingOn = on;
            Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", $"GalrinorAudioController.PlatformRecordingOn = {on}");
        }

        private void PlatformSetVad(bool on)
        {
            PlatformVadOn = on;
        }

        public void SetMaxWaitTimeHALComplete(long time)
        {
            PlatformMaxWaitTimeHALComplete = time;
        }

        internal void PlatformSetBluetoothSco(bool on)
        {
            // On: switches to the configured Bluetooth SCO mode and starts SCO when it is not on.
            // Off: returns to Normal mode only outside a session, then stops SCO.
            if (on)
            {
                if (AudioManagerEx.Mode != _audioEffect.ModeInCommunicationInBluetoothSco) AudioManagerEx.SetAudioMode(_audioEffect.ModeInCommunicationInBluetoothSco);
                if (!AudioManagerEx.BluetoothScoOn) AudioManagerEx.StartBluetoothSco();
            }
            else
            {
                if (!_isInCommunication && AudioManagerEx.Mode != Mode.Normal) AudioManagerEx.SetAudioMode(Mode.Normal);
                if (AudioManagerEx.BluetoothScoOn) AudioManagerEx.StopBluetoothSco();
            }
        }

        internal bool PlatformGetHeadsetHasBluetoothSco()
        {
            // True only when a headset is plugged in and it offers SCO.
            if (AudioManagerEx.HeadsetPluggedIn && AudioManagerEx.HeadsetHasBluetoothSco)
            {
                return true;
            }
            return false;
        }

        public void Initialize(AudioSetting volumeAdjuster)
        {
            // _audioSetting is read by SelectOutAudioDeviceType, and _audioEffect by the rest;
            // both refer to the same object. PlatformInitialize sets _audioEffect before its first
            // await, so it is set when Initialize returns while sound preloading may still be
            // running.
            _audioSetting = volumeAdjuster;
            PlatformInitialize(volumeAdjuster);
        }

        /// <summary>
        /// VAD処理、再生バッファ、録音バッファをリセット後、再生、録音の準備。
        /// UIにアクセス可能なオブジェクトからの呼出しを想定。
        /// </summary>
        public void PrepareStart()
        {
            PlatformPrepareStart();
        }

        /// <summary>
        /// 音声入出力を停止します
        /// </summary>
        /// <returns></returns>
        public void Stop(string endSound)
        {
            PlatformStop(endSound);
        }

        /// <summary>
        /// Returns the output to use now, from the allowed set in OutAudioDeviceType and the
        /// current headset state.
        /// </summary>
        public OutAudioDeviceType SelectOutAudioDeviceType(bool useCache = false)
        {
            // AlwaysBuiltinSpeakerEnabled with a plugged headset forces the speaker. It is checked
            // before the cache, so it takes effect immediately.
            if (_audioSetting.Play.AlwaysBuiltinSpeakerEnabled && PlatformHeadsetPluggedIn) return OutAudioDeviceType.BuiltinSpeaker;

            if (useCache)
            {
                // useCache returns a choice made within the last three seconds; the play loop
                // passes true for every chunk.
                OutAudioDeviceType? result = _memoryCache.Get<OutAudioDeviceType?>(_CACHE_KEY_SELECT_OUT_AUDIO_DEVICE_TYPE);
                if (result != null) return result.Value;
            }

            OutAudioDeviceType outDeviceType;
            // Order: Headset when it is allowed and any headset or wired headset is plugged in,
            // then BuiltinSpeaker when allowed, else BuiltinEarpiece. For example, with only
            // BuiltinSpeaker allowed and a headset plugged in, the result is BuiltinSpeaker.
            if ((HeadsetPluggedIn || WiredHeadsetPluggedIn) && (OutAudioDeviceType & OutAudioDeviceType.Headset) == OutAudioDeviceType.Headset)
            {
                outDeviceType = OutAudioDeviceType.Headset;
            }
            else if ((OutAudioDeviceType & OutAudioDeviceType.BuiltinSpeaker) == OutAudioDeviceType.BuiltinSpeaker)
            {
                outDeviceType = OutAudioDeviceType.BuiltinSpeaker;
            }
            else
            {
                outDeviceType = OutAudioDeviceType.BuiltinEarpiece;
            }

            // Every fresh computation refreshes the cache, including calls with useCache false.
            _memoryCache.AddOrUpdate(_CACHE_KEY_SELECT_OUT_AUDIO_DEVICE_TYPE, (OutAudioDeviceType?)outDeviceType, TimeSpan.FromSeconds(3));
            return outDeviceType;
        }

        public async Task StartAsync(AudioPlayBuffer playBuffer, AudioRecordBuffer recordBuffer, bool useEarSpeaker, string startSound, string recordStartSound, string voiceEdgeSound, bool isMonitoringIncome,bool isHalfDuplexOn)
        {
            await PlatformStart(playBuffer, recordBuffer, useEarSpeaker, startSound, recordStartSound, voiceEdgeSound, isMonitoringIncome, isHalfDuplexOn);
        }

        public async Task PlayAlertAsync(string filename, CancellationToken cancellationToken)
        {
            await PlatformPlayAlertAsync(filename, cancellationToken);
        }
        #endregion

        #region 低レベル 効果音
        private async Task PlatformPlayAlertAsync(string filename, CancellationToken cancellationToken)
        {
            await PlayAlertAsync(_audioEffect.Sound, filename, cancellationToken);
        }

        /// <summary>
        /// Plays one packaged sound on a reusable alert track. Returns true when the sound was
        /// played or deliberately skipped, and false when it could not be loaded. Stores
        /// soundSetting in _soundSetting, which CreateAudioTrackHelper reads.
        /// </summary>
        private async Task<bool> PlayAlertAsync(SoundSetting soundSetting, string filename, CancellationToken cancellationToken)
        {
            _soundSetting = soundSetting;

            var volLevel = AudioManagerEx.GetStreamVolume(GetCurrentPlayStream());
            // The alert is skipped, yet reported as success, in vibrate or silent mode or at
            // stream volume 0. The volume comes from the voice track's stream, or from Music when
            // there is no voice track.
            if (AudioManagerEx.RingerMode == RingerMode.Vibrate || AudioManagerEx.RingerMode == RingerMode.Silent || volLevel <= 0) return true;

            var param = _soundSetting.SoundFiles?.FirstOrDefault(p => p.Filename == filename);
            // A matching SoundFiles entry sets the alert format fields and may mark the file as
            // ignored, which also returns success.
            if (param != null)
            {
                _enc = param.Encoding;
                _sampleRate = Convert.ToInt32(param.SampleRate);
                _channel = param.Channel;
                if (param.Ignore) return true;
            }

            DiscreteSignal soundSignal = null;
            // A load error is logged and returns false. A cancellation during loading is swallowed
            // and playback continues.
            try
            {
                soundSignal = await TakeSoundAsync(filename);
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "効果音の再生に失敗しました。filename = " + filename, e);
                return false;
            }

            soundSignal = FilterAlertPcm(soundSignal, _soundSetting);

            AudioTrackHelper audioTrackForAlert;
            lock (_audioTrackForAlertsSync)
            {
                //何重にもAudioTrack作りたくないので使いまわす
                audioTrackForAlert = _audioTrackForAlerts.FirstOrDefault(p => p.Original.SampleRate == _sampleRate && p.Original.ChannelConfiguration == _channel && p.Original.AudioFormat == _enc);
                // Tracks are keyed by sample rate, channel mask and encoding, so one track exists
                // per alert format until PlatformStop or Dispose releases them.
                if (audioTrackForAlert == null)
                {
                    audioTrackForAlert = CreateAudioTrackHelper();
                    _audioTrackForAlerts.Add(audioTrackForAlert);
                }
            }

            Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "Play Sound File = " + filename);
            // Only one alert plays at a time; a second call waits here until the first has written
            // its sound and paused its track.
            await _alertsSync.WaitAsync();
            try
            {
                // The route is recomputed without the cache for each alert.
                audioTrackForAlert.OutAudioDeviceType = SelectOutAudioDeviceType(false);
                if (audioTrackForAlert.PlayState != PlayState.Playing) audioTrackForAlert.Play();
                try
                {
                    // The whole sound is written with edge set, so it is padded and the call
                    // returns only after about the output latency.
                    await audioTrackForAlert.WriteAsync(soundSignal, true);
                }
                finally
                {
                    if (audioTrackForAlert != null)
                    {
                        // With AlwaysBuiltinSpeakerEnabled and a plugged headset, the used track
                        // is stopped, released and replaced in the list by a fresh one, and errors
                        // during that swap are ignored. Otherwise the track is only paused and
                        // kept for reuse.
                        if (_audioEffect.Play.AlwaysBuiltinSpeakerEnabled && PlatformHeadsetPluggedIn)
                        {
                            lock (_audioTrackForAlertsSync)
                            {
                                try
                                {
                                    //IM560対策
                                    audioTrackForAlert.Pause(true);
                                    _audioTrackForAlerts.Remove(audioTrackForAlert);
                                    audioTrackForAlert.Release();
                                    audioTrackForAlert = CreateAudioTrackHelper();
                                    _audioTrackForAlerts.Add(audioTrackForAlert);//終了処理で開放する
                                }
                                catch { }
                            }
                        }
                        else
                        {
                            audioTrackForAlert.Pause();
                        }
                    }
                }
            }
            finally
            {
                _alertsSync.Release();
            }
            return true;
        }

        /// <summary>
        /// Builds a new alert track; the callers add it to _audioTrackForAlerts under
        /// _audioTrackForAlertsSync.
        /// </summary>
        private AudioTrackHelper CreateAudioTrackHelper()
        {
            //再生効果音のサンプリング値でAudioTrackを生成する
            Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "GalrinorAudioController Create AudioTrack For Alert");

            // Uses the current alert format fields and _soundSetting, the minimum buffer for that
            // format and a new session id. A failed build is only logged; Play, Pause, Stop and
            // WriteAsync on the helper then return at once.
            var sessionId = AudioManagerEx.GenerateAudioSessionId();
            int minBuffersize = AudioTrack.GetMinBufferSize(_sampleRate, _channel, _enc);

            AudioTrack at = null;

            at = new AudioTrack.Builder().SetAudioAttributes(
                                        new AudioAttributes.Builder()
                                        .SetContentType(_soundSetting.ContentType)
                                        .SetUsage(_soundSetting.Usage)
                                        .SetLegacyStreamType(_soundSetting.Stream)
                                        .Build()
                                    )
                                    .SetAudioFormat(
                                        new AudioFormat.Builder()
                                        .SetEncoding(_enc)
                                        .SetSampleRate(_sampleRate)
                                        .SetChannelMask(_channel)
                                        .Build()
                                    )
                                    .SetTransferMode(AudioTrackMode.Stream)
                                    .SetBufferSizeInBytes(minBuffersize)
                                    .SetSessionId(sessionId)
                                    .Build();
            if (at.State != AudioTrackState.Initialized)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("GalrinorXamarinSDK", "GalrinorAudioController.PlayAlert() AudioTrack.Build Failed.");
            }

            Console.WriteLine($"((int)Build.VERSION.SdkInt={(int)Build.VERSION.SdkInt}");
            // On Android 12 (S) and later, when a SCO-capable headset is connected, the first
            // Bluetooth SCO or A2DP output becomes the preferred device.
            if (BuildVersionCodes.S <= Build.VERSION.SdkInt && this.GetHeadsetHasBluetoothSco())
            {
                AudioManager am = (AudioManager)Application.Context.GetSystemService(global::Android.Content.Context.AudioService);
                at.SetPreferredDevice(am.GetDevices(GetDevicesTargets.Outputs).FirstOrDefault(p => p.Type == AudioDeviceType.BluetoothSco || p.Type == AudioDeviceType.BluetoothA2dp));
            }
            // Alert helpers get no platform equalizer; warm-up follows the sound settings.
            var audioTrackHelper = new AudioTrackHelper(at, minBuffersize, _soundSetting.WarmupEnabled, false, PlatformMaxWaitTimeHALComplete, _audioEffect.FuncUseRemoteSubmix());

            return audioTrackHelper;
        }

        #endregion

        /// <summary>
        /// オーディオアウトプットストリームを生成
        /// </summary>
        /// <returns></returns>
        private AudioTrackHelper CreateNewAudioTrackAndOldRelease(AudioTrackHelper oldAudioTrack, AudioTrackMode mode)
        {
            //事前に閉じる
            Release(oldAudioTrack);

            // The voice track is always 8000 Hz mono 16-bit. Usage, content type and stream come
            // from _audioEffect.Play, and the transfer mode from the caller.
            var sessionId = AudioManagerEx.GenerateAudioSessionId();

            //再生側を8000Hzに合わせる必要がある
            int minBuffersize = AudioTrack.GetMinBufferSize(_SAMPLING_RATE, ChannelOut.Mono, Android.Media.Encoding.Pcm16bit);
            AudioTrack at = null;
            // Repeats the build until the track initializes, at most three times; a failed track
            // is released before the next build. A last failure is only logged, and the helper then
            // does nothing, because every method checks for Initialized.
            int tries = 0;
            do
            {
                at?.Release();
                Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", $"Create AudioTrack ContentType = {_audioEffect.Play.ContentType}, Usage = {_audioEffect.Play.Usage}, Mode = {mode}");
                at = new AudioTrack.Builder().SetAudioAttributes(
                                        new AudioAttributes.Builder()
                                        .SetContentType(_audioEffect.Play.ContentType)
                                        .SetUsage(_audioEffect.Play.Usage)
                                        .SetLegacyStreamType(_audioEffect.Play.Stream)
                                        .Build()
                                    )
                                    .SetAudioFormat(
                                        new AudioFormat.Builder()
                                        .SetEncoding(Android.Media.Encoding.Pcm16bit)
                                        .SetSampleRate(_SAMPLING_RATE)
                                        .SetChannelMask(ChannelOut.Mono)
                                        .Build()
                                    )
                                    .SetTransferMode(mode)
                                    .SetBufferSizeInBytes(minBuffersize)
                                    .SetSessionId(sessionId)
                                    .Build();

                if (at.State == AudioTrackState.Initialized) break;
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("GalrinorXamarinSDK", "GalrinorAudioController.CreateNewAudioTrackAndOldRelease() AudioTrack.Build Failed.");

            } while (++tries < 3);

            Console.WriteLine($"((int)Build.VERSION.SdkInt={(int)Build.VERSION.SdkInt}");
            // The same Bluetooth preference as for alert tracks is applied to the voice track.
            if (BuildVersionCodes.S <= Build.VERSION.SdkInt && this.GetHeadsetHasBluetoothSco())
            {
                AudioManager am = (AudioManager)Application.Context.GetSystemService(global::Android.Content.Context.AudioService);
                at.SetPreferredDevice(am.GetDevices(GetDevicesTargets.Outputs).FirstOrDefault(p => p.Type == AudioDeviceType.BluetoothSco || p.Type == AudioDeviceType.BluetoothA2dp));
            }
            // Unlike alert tracks, the voice track gets a platform equalizer, which
            // ResetAudioTrackVolume configures for each output device.
            var audioTrackHelper = new AudioTrackHelper(at, minBuffersize, _audioEffect.Play.WarmupEnabled, true, PlatformMaxWaitTimeHALComplete, _audioEffect.FuncUseRemoteSubmix());

            return audioTrackHelper;
        }

        /// <summary>
        /// Release errors are logged, not thrown, so a broken old track cannot block building a new
        /// one or stopping.
        /// </summary>
        private static void Release(AudioTrackHelper old)
        {
            try
            {
                if (old != null)old.Release();
            }
            catch (Exception e)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "AndroidAudioController.CreateNewAudioTrackAndOldRelease AudioTrack dispose error.", e);
            }
        }

        /// <summary>
        /// Releases any previous recorder, then builds an 8000 Hz mono 16-bit AudioRecord with the
        /// minimum buffer size and wraps it with the effects enabled in _audioEffect.Record.
        /// </summary>
        private AudioRecordHelper CreateNewAudioRecordAndOldRelease(AudioRecordHelper old, bool isHalfDuplexOn = true)
        {
            if (old != null)
            {
                //事前に閉じる
                old.Release();
                old = null;
            }

            //今の所8000Hzをサポート。PCM_16bit
            int minBuffersize = AudioRecord.GetMinBufferSize(_SAMPLING_RATE, ChannelIn.Mono, Android.Media.Encoding.Pcm16bit);
            // Source selection: full duplex (isHalfDuplexOn false) uses the IP sources, with a
            // headset variant. Half duplex uses AudioSourceInHeadset when a headset is plugged in,
            // and AudioSource otherwise.
            var audioSource = _audioEffect.Record.AudioSource;
            if (!isHalfDuplexOn)
            {
                if (HeadsetPluggedIn)
                {
                    audioSource = _audioEffect.Record.AudioSourceInHeadsetForIP;
                }
                else
                {
                    audioSource = _audioEffect.Record.AudioSourceForIP;
                }
            }else if (HeadsetPluggedIn)
            {
                audioSource = _audioEffect.Record.AudioSourceInHeadset;
            }           
            var audioRecord = new AudioRecord(audioSource, _SAMPLING_RATE, ChannelIn.Mono, Android.Media.Encoding.Pcm16bit, minBuffersize);
            bool ns = false;
            if (_audioEffect.Record != null) ns = _audioEffect.Record.NoiseSupression;
            bool aec = false;
            if (_audioEffect.Record != null) aec = _audioEffect.Record.AcousticEchoCanceler;
            bool agc = false;
            if (_audioEffect.Record != null) agc = _audioEffect.Record.AutomaticGainControl;
            // AlwaysBuiltinMicEnabled pins input to the first built-in microphone even when a
            // headset is plugged in.
            if (_audioEffect.Record != null &&  _audioEffect.Record.AlwaysBuiltinMicEnabled)
            {
                var audioManager = (AudioManager)Application.Context.GetSystemService(global::Android.Content.Context.AudioService);
                var devices = audioManager.GetDevices(GetDevicesTargets.Inputs);
                var device = devices.FirstOrDefault(p => p.Type == AudioDeviceType.BuiltinMic);
                audioRecord.SetPreferredDevice(device);
            }
            // Every read returns up to 160 samples, which is 20 ms at 8000 Hz.
            var audioRecordHelper = new AudioRecordHelper(audioRecord, ns, _REC_PCM_READ_SIZE, aec, agc);
            return audioRecordHelper;
        }

        /// <summary>
        /// Releases and disposes a LoudnessEnhancer; null is accepted.
        /// </summary>
        private void Release(Android.Media.Audiofx.LoudnessEnhancer old)
        {
            if (old != null)
            {
#pragma warning disable CA1416
                old.Release();
                old.Dispose();
#pragma warning restore CA1416
            }
        }

        private Android.Media.Audiofx.LoudnessEnhancer _loudness = null;

        #region 低レベル API 
        private void PlatformPrepareStart()
        {
        }

        private async Task PlatformStart(AudioPlayBuffer playBuffer, AudioRecordBuffer recordBuffer, bool useEarSpeaker, string startSound, string recordStartSound, string voiceEdgeSound, bool isMonitoringIncome,bool isHalfDuplexOn)
        {
            // Holds the static start/stop gate for the whole start, including the start sound, so
            // PlatformStop waits until the session is fully up.
            await _semaphoreStartStopProc.WaitAsync();
            try
            {
                // _startTalkingSoundCompleted is cleared first, so the capture loop and
                // PlatformSetRecording wait for the start sound played below.
                _isInCommunication = true;
                _startTalkingSoundCompleted = false;
                _playBuffer = playBuffer;
                _recordBuffer = recordBuffer;
                _playHighShelfFilter = null;
                _playLowShelfFilter = null;
                _playPeakFilter = null;
                if (_audioEffect.Play.McPlayEqualizerFilter)
                {
                    var lowShlef = _audioEffect.Play.LowShelf;
                    if (lowShlef != null)
                        _playLowShelfFilter = new LowShelfFilter(lowShlef.Frequency, lowShlef.Q, lowShlef.Gain);

                    var peaking = _audioEffect.Play.PeakingEq;
                    if (peaking != null)
                        _playPeakFilter = new PeakFilter(peaking.Frequency, peaking.Q, peaking.Gain);

                    var heighShelf = _audioEffect.Play.HighShelf;
                    if (heighShelf != null)
                        _playHighShelfFilter = new HighShelfFilter(heighShelf.Frequency, heighShelf.Q, heighShelf.Gain);
                }

                // Resets the shared Vad state for the new session with _VAD_TEMPORARY_SIZE, the
                // 8000 Hz rate and mode 3.
                Plugin.Galrinor.Audio.Vad.Reset(_VAD_TEMPORARY_SIZE);
                Plugin.Galrinor.Audio.Vad.SetSampleRate(_SAMPLING_RATE);
                Plugin.Galrinor.Audio.Vad.SetMode(3);

                ResetAudioTrackVolume(_audioEffect.Play);

                CancellationToken cancellationToken;

                lock (_audioRecordSync)
                {
                    // The token source is created under _audioRecordSync and its token is copied
                    // locally, so the loops keep a valid token even after PlatformStop nulls the
                    // field.
                    _recAndPlayProcCancellationTokenSource = new CancellationTokenSource();
                    cancellationToken = _recAndPlayProcCancellationTokenSource.Token;
                }

                // With _isInCommunication now true, this selects the communication mode and
                // speakerphone for the chosen output.
                SetAudioManagerMode();

                //オーディオインプットストリーム生成
                _audioRecord = CreateNewAudioRecordAndOldRelease(_audioRecord,isHalfDuplexOn);

                //オーディオアウトプットストリームを生成
                lock (_audioTrackSync)
                {
                    // The old voice track is released and replaced under the same lock that
                    // ResetAudioTrackVolume uses.
                    _audioTrack = CreateNewAudioTrackAndOldRelease(_audioTrack, AudioTrackMode.Stream);
                }
                //録音/再生処理を開始
                StartAudioPlayAndRecordProcessAsync(_audioRecord, _audioTrack, recordStartSound, voiceEdgeSound, cancellationToken, isMonitoringIncome, isHalfDuplexOn);

                // The loops are already running here. When a SCO headset is present but SCO is
                // off, SCO is started and the method polls every 10 ms until SCO is on, recording
                // is off or the session is cancelled.
                if (HeadsetHasBluetoothSco && !AudioManagerEx.BluetoothScoOn)
                {
                    AudioManagerEx.StartBluetoothSco();
                    while (!AudioManagerEx.BluetoothScoOn && RecordingOn)
                    {
                        try
                        {
                            await Task.Delay(_VAD_TEMPORARY_SIZE, cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            break;
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                }

                // The start sound plays on an alert track, and a failure is logged without
                // aborting the start. Afterwards, whether or not the sound played,
                // _startTalkingSoundCompleted lets recording and record-start sounds proceed.
                if (!string.IsNullOrEmpty(startSound))
                {
                    //効果音を再生
                    try
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "Play Start Talking Sound.");
                        await PlatformPlayAlertAsync(startSound, cancellationToken);
                    }
                    catch (Exception e)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "通話開始時の効果音再生処理でエラーが発生しました。", e);
                    }
                }
                _startTalkingSoundCompleted = true;
            }
            finally
            {
                _semaphoreStartStopProc.Release();
            }
        }

        /// <summary>
        /// async void, so Stop returns at the first await and callers cannot wait for the teardown.
        /// The static gate still orders it after a running PlatformStart and before the next one.
        /// </summary>
        private async void PlatformStop(string endSound)
        {
            await _semaphoreStartStopProc.WaitAsync();
            try
            {
                _isInCommunication = false;
                _startTalkingSoundCompleted = false;
                // The end sound plays first, with its own token that is never cancelled, while the
                // loops are still running.
                if (!string.IsNullOrEmpty(endSound))
                {
                    //効果音を再生
                    try
                    {
                        using (var cts = new CancellationTokenSource())
                        {
                            Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", "Play End Talking Sound.");
                            await PlatformPlayAlertAsync(endSound, cts.Token);
                        }
                    }
                    catch (Exception e)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "通話終了時の効果音再生処理でエラーが発生しました。", e);
                    }
                }

                // Cancelling ends the capture loop, the start-sound task and the play loop; each
                // then runs its own cleanup of the recorder, track and buffers.
                if (_recAndPlayProcCancellationTokenSource != null)
                {
                    _recAndPlayProcCancellationTokenSource.Cancel();
                    _recAndPlayProcCancellationTokenSource.Dispose();
                    _recAndPlayProcCancellationTokenSource = null;
                }

                //再生/録音停止設定を行う
                PlatformSetPlay(false);
                // Turning recording off clamps pending start sounds and raises RecordingOnChanged
                // if recording was on.
                PlatformSetRecording(false);

                // With _isInCommunication false, this restores Normal mode, or the SCO mode when a
                // SCO headset is connected, and turns the speakerphone off.
                SetAudioManagerMode();

                // _loudness is released and cleared only here.
                Release(_loudness);
                _loudness = null;

                lock (_audioRecordSync)
                {
                    if (_audioRecord != null)
                    {
                        _audioRecord.Release();
                        _audioRecord = null;
                    }
                }

                lock (_audioTrackSync)
                {
                    Release(_audioTrack);
                    _audioTrack = null;
                }

                //効果音トラック開放
                await _alertsSync.WaitAsync();
                // Alert tracks are released on a worker thread while _alertsSync is held, so no
                // alert is being written while they go. The list is emptied under its lock before
                // the releases, and each release failure is logged on its own.
                try
                {
                    await Task.Run(() =>
                    {
                        AudioTrackHelper[] alerts = _audioTrackForAlerts.ToArray();
                        lock (_audioTrackForAlertsSync)
                        {
                            _audioTrackForAlerts.Clear();
                        }
                        foreach (var alert in alerts)
                        {
                            try { alert.Release(); }
                            catch (Exception e)
                            {
                                Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "効果音用AudioTrackの破棄処理でエラーが発生しました。1", e);
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "効果音用AudioTrackの破棄処理でエラーが発生しました。2", e);
                }
                finally
                {
                    _alertsSync.Release();
                }
            }
            finally
            {
                _semaphoreStartStopProc.Release();
            }
        }

        /// <summary>
        /// Derives audio mode and speakerphone from session state and routing. Outside a session it
        /// uses the SCO mode when a SCO headset is connected, otherwise Normal, with the speaker
        /// off. In a session it uses ModeInCommunication, or the headset or SCO variant when a
        /// headset is plugged in.
        /// </summary>
        private void SetAudioManagerMode()
        {
            Mode mode;

            bool speaker = AudioManagerEx.SpeakerphoneOn;

            //通信中ではない
            if (!_isInCommunication)
            {
                if (PlatformGetHeadsetHasBluetoothSco())
                {
                    mode = _audioEffect.ModeInCommunicationInBluetoothSco;
                }
                else
                {
                    mode = Mode.Normal;
                }
                speaker = false;
            }

            //通信中(HeadsetはMMに設定)            
            else
            {
                mode = _audioEffect.ModeInCommunication;
                if (HeadsetPluggedIn)
                {
                    mode = _audioEffect.ModeInCommunicationInHeadset;
                    if (HeadsetHasBluetoothSco)
                    {
                        mode = _audioEffect.ModeInCommunicationInBluetoothSco;
                    }
                }

                //スピーカーが有りまくりでスピーカー接続した瞬間からビープ音が鳴るので
                //スピーカー接続しないようにする
                if (SelectOutAudioDeviceType() == OutAudioDeviceType.BuiltinEarpiece)
                {
                    mode = Mode.InCommunication;
                    speaker = false;
                }
                else
                {
                    if (mode == Mode.InCommunication && !HeadsetPluggedIn)
                    {
                        speaker = true;
                    }
                    else
                    {
                        speaker = false;
                    }
                }
            }

            // Mode and speakerphone are written only when they differ from the current values.
            if (AudioManagerEx.Mode != mode)
                AudioManagerEx.SetAudioMode(mode);

            if (speaker != AudioManagerEx.SpeakerphoneOn)
                AudioManagerEx.SpeakerphoneOn = speaker;
        }

        /// <summary>
        /// async void wrapper that runs the capture and play pipelines concurrently. Nothing awaits
        /// it, so any failure other than cancellation is only logged here.
        /// </summary>
        private async void StartAudioPlayAndRecordProcessAsync(AudioRecordHelper audioRecordHelper, AudioTrackHelper audioTrackHelper,
            string recordStartSoundFile, string voiceEdgeSoundFile, CancellationToken cancellationToken, bool isMonitoringIncome,bool isHalfDuplexOn)
        {
            try
            {
                Task recordTask = StartAudioRecordProcessAsync(audioRecordHelper, recordStartSoundFile, cancellationToken, isMonitoringIncome, isHalfDuplexOn);
                Task playTask = StartAudioPlayProcessAsync(audioTrackHelper, voiceEdgeSoundFile, cancellationToken);
                await Task.WhenAll(recordTask, playTask);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "録音/再生処理中に予期しないエラーが発生しました。", e);
            }
        }

        /// <summary>
        /// Runs two tasks until cancellation: a startup task that plays record-start sounds on
        /// demand, and the capture loop. Once both have ended, it stops the recorder and the record
        /// buffer and logs any errors.
        /// </summary>
        private async Task StartAudioRecordProcessAsync(AudioRecordHelper audioRecord, string recordStartSoundFile,
            CancellationToken cancellationToken, bool isMonitoringIncome,bool isHalfDuplexOn)
        {
            DiscreteSignal recSignal = null;
            DiscreteSignal recFileSignal = null;
            var vadResult = false;
            var speaking = false;
            List<Task> tasks = new List<Task>();
            // The start-sound request count is reset each session, so requests left from a
            // previous session play nothing. It is reset here, before the session's start sound
            // completes: a reset inside the task below could drop a request of this session.
            Interlocked.Exchange(ref _recordingOnCount, 0);
            var startupTask = Task.Run(async () =>
            {
                try
                {
                    // The record-start sound is preloaded into the static cache; a failure is
                    // logged and the loop still runs.
                    if (!string.IsNullOrEmpty(recordStartSoundFile))
                        await TakeSoundAsync(recordStartSoundFile);
                }
                catch (Exception e)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "効果音の読み込みに失敗しました。", e);
                }

                // Polls every 10 ms for pending record-start requests.
                while (!cancellationToken.IsCancellationRequested)
                {
                    //録音開始カウントに1以上の数値が入っていれば開始音声再生処理を開始する
                    if ((0 < _recordingOnCount))
                    {
                        try
                        {
                            bool recordingStartSoundPlayed = false;
                            // While VAD is on, or no sound is configured, pending requests are
                            // discarded instead of played.
                            if (!string.IsNullOrEmpty(recordStartSoundFile) && !PlatformVadOn)
                            {
                                //効果音を再生
                                Plugin.XamarinUtil.Logging.EventLogger.LogStartMedhot("Play Start Recording Sound");

                                //録音開始カウントに1以上の数値が入っていたら録音開始音声を再生する
                                while ((0 < _recordingOnCount) && !cancellationToken.IsCancellationRequested)
                                {
                                    // The decrement is unconditional, so a request that arrives
                                    // before the start sound has completed is consumed without
                                    // playing anything.
                                    if (_startTalkingSoundCompleted)
                                    {
                                        // Each play awaits the whole alert, so consecutive
                                        // requests play one after another.
                                        await PlatformPlayAlertAsync(recordStartSoundFile, cancellationToken);
                                        recordingStartSoundPlayed = true;
                                    }
                                    //開始音声再生後は、録音開始カウントを減らす
                                    Interlocked.Decrement(ref _recordingOnCount);
                                }
                                Plugin.XamarinUtil.Logging.EventLogger.LogEndMedhot("Play Start Recording Sound");
                            }
                            else
                            {
                                Interlocked.Exchange(ref _recordingOnCount, 0);
                            }

                            // After a sound actually played, the recorder is restarted unless
                            // AlwaysBuiltinSpeakerEnabled applies with a plugged headset. The
                            // record buffer is restarted if it is stopped, whether or not a sound
                            // played.
                            if (PlatformRecordingOn)
                            {
                                if ((!_audioEffect.Play.AlwaysBuiltinSpeakerEnabled || !PlatformHeadsetPluggedIn)
                                    && recordingStartSoundPlayed
                                    && audioRecord.RecordingState == RecordState.Recording)
                                {
                                    audioRecord.Stop();
                                    audioRecord.StartRecording();
                                }
                                if (!_recordBuffer.IsRunning) _recordBuffer.Restart();
                            }
                        }
                        catch (OperationCanceledException) { }
                        catch (Exception e)
                        {
                            Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "録音開始時の効果音の再生処理中に予期しないエラーが発生しました。", e);
                        }
                    }
                    else
                    {
                        // Task.Delay with the token throws on cancellation, which ends the task;
                        // the WhenAll catch below ignores that exception.
                        await Task.Delay(_VAD_TEMPORARY_SIZE, cancellationToken);
                    }
                }
            }, cancellationToken);

            tasks.Add(startupTask);

            //音声録音処理
            var recTask = Task.Run(async () =>
              {
                  //録音用スレッド優先度
                  global::Android.OS.Process.SetThreadPriority(global::Android.OS.ThreadPriority.Audio);
                  // Recording starts only after the start sound has completed, and each start
                  // clears the record buffer and restarts it when recording is on. Until then the
                  // loop idles in 10 ms steps.
                  while (!cancellationToken.IsCancellationRequested)
                  {
                      if (audioRecord.RecordingState != RecordState.Recording && _startTalkingSoundCompleted)
                      {
                          audioRecord.StartRecording();
                          _recordBuffer.Clear();
                          if (PlatformRecordingOn) _recordBuffer.Restart();
                      }

                      if (audioRecord.RecordingState != RecordState.Recording)
                      {
                          await Task.Delay(_VAD_TEMPORARY_SIZE);
                          continue;
                      }
                      // Reading continues while recording is off, so the recorder and VAD stay
                      // live; only the record buffer is stopped.
                      if(!PlatformRecordingOn && _recordBuffer.IsRunning) _recordBuffer.Stop();
                      recSignal = audioRecord.Read();
                      if (recSignal == null || recSignal.Length < 0) continue;

                      if (PlatformVadOn)
                      {
                          if (0 < recSignal.Length)
                          {
                              // The float chunk is converted back to 16-bit samples for
                              // Vad.Process; an empty chunk keeps the previous speaking value.
                              var signalShorts = recSignal.ToShorts(_MS_BYTES);
                              speaking = Vad.Process(signalShorts);
                          }

                          // VadChanged fires only on a transition. vadResult holds the previous
                          // state, and it is kept false while VAD is off, so re-enabling VAD
                          // starts from not speaking.
                          if (vadResult != speaking)
                          {
                              VadChanged?.Invoke(this, new VadEventArgs(speaking));
                              //発話中になったら、その間に記録していたVad解析していないデータを復元、録音バッファに登録する
                              if (speaking)
                              {
                                  short[] shorts = Vad.TakeTemporaryStorage();
                                  // The replacement chunk takes the current chunk's sampling rate.
                                  recSignal = DiscreteSignal.From(recSignal.SamplingRate, shorts);
                                  if (PlatformRecordingOn && !_recordBuffer.IsRunning) _recordBuffer.Restart();
                              }
                          }
                          vadResult = speaking;
                      }
                      else
                      {
                          vadResult = false;
                      }

                      // Filtering uses the cached headset state. AudioRecorded fires only when
                      // recording is on, the buffer is running and Add accepted samples, and a
                      // handler exception is logged so it cannot end the loop.
                      var result = FilterRecordPcm(recSignal, PlatformHeadsetPluggedInCache, isMonitoringIncome,out recFileSignal, isHalfDuplexOn);
                      if (PlatformRecordingOn && _recordBuffer.IsRunning && 0 < _recordBuffer.Add(result))
                      {
                          try
                          {
                              AudioRecorded?.Invoke(this, new AudioEventArgs(result, recFileSignal));
                          }
                          catch (Exception e)
                          {
                              Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.AudioRecordedイベント内でエラーが発生。" + e.Message, e);
                          }
                      }
                  }
              }, cancellationToken);
            tasks.Add(recTask);

            try
            {
                await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.StartAudioRecordProcessAsync Error:" + e.Message, e);
            }

            //録音リソース解放                        
            try { if (audioRecord.State == State.Initialized && audioRecord.RecordingState == RecordState.Recording) audioRecord.Stop(); }
            catch (Exception e) { Plugin.XamarinUtil.Logging.EventLogger.LogWarn("GalrinorXamarinSDK", "GalrinorAudioController.StartAudioRecordProcessAsync AudioRecord Stop Error:" + e.Message); }
            // The buffer is stopped even when stopping the recorder failed.
            try { _recordBuffer.Stop(); }
            catch (Exception e) { Plugin.XamarinUtil.Logging.EventLogger.LogWarn("GalrinorXamarinSDK", "GalrinorAudioController.StartAudioRecordProcessAsync RecordBuffer Stop Error:" + e.Message); }
        }



        /// <summary>
        /// Keeps the voice track fed from _playBuffer, applies play filters and volume, and pads
        /// the end of each utterance. When the buffer is empty and playback has finished, it pauses
        /// the track, plays the voice-edge sound and raises PlayBufferEmpty. On exit it stops the
        /// track and clears the play buffer.
        /// </summary>
        private async Task StartAudioPlayProcessAsync(AudioTrackHelper audioTrack, string voiceEdgeSoundFile, CancellationToken cancellationToken)
        {
            try
            {

                if (!string.IsNullOrEmpty(voiceEdgeSoundFile))
                {
                    try
                    {
                        await TakeSoundAsync(voiceEdgeSoundFile);
                    }
                    catch (Exception e)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "効果音の読み込みに失敗しました。", e);
                    }
                }

                var plusSound = DiscreteSignal.From(_SAMPLING_RATE, new short[200]);

                List<DiscreteSignal> playSignals = new List<DiscreteSignal>();

                // The loop runs on a pool thread at audio priority. It is awaited, so the cleanup
                // after it runs only once the loop has ended.
                await Task.Run(async () =>
                {
                    // 再生用スレッド優先度上げ
                    global::Android.OS.Process.SetThreadPriority(global::Android.OS.ThreadPriority.Audio);

                    // -1 forces a volume reset on the first chunk that is played.
                    int curVolumeLevel = -1;
                    audioTrack.WaitStartTimeHalComplete = null;

                    //再生ループ
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        // Ringer changes are checked on every iteration, even while idle.
                        if (AudioManagerEx.RingerMode != _prevRingerMode)
                        {
                            ResetAudioTrackVolume(_audioEffect.Play);
                            _prevRingerMode = AudioManagerEx.RingerMode;
                        }

                        // At 6400 or more unplayed bytes the loop sleeps 25 ms instead of taking
                        // more, which bounds the track's backlog.
                        if (6400 <= audioTrack.PlayingBytes)
                        {
                            //再生バッファに十分入っていれば少し休む
                            await Task.Delay(25);
                            continue;
                        }
                        //再生バッファーから音声を取り出し
                        DiscreteSignal playSignal = _playBuffer.Take();
                        //再生バッファーから音声を取れなかったら少し休む
                        if (playSignal.Length <= 0)
                        {
                            //推定再生完了状態であれば再生バッファーが空であることを告げて
                            //イベント側の対応を待ち、推定再生完了状態でなければ１フレーム分の
                            //時間(25ms)だけ少し休むことで上位層における再生バッファ排出処理を
                            //より効率的に行えるようにする。
                            if (audioTrack.IsPlayCompleted())
                            {
                                // Playback has finished, so the wait clock is cleared and the next
                                // empty period is measured afresh.
                                audioTrack.WaitStartTimeHalComplete = null;

                                try
                                {
                                    //効果音再生中はEmptyイベントを発生させない
                                    if (!_playBuffer.IsBuffering && audioTrack.PlayState == PlayState.Playing)
                                    {
                                        // Pauses, with trailing silence, before the voice-edge
                                        // sound so the two do not overlap, then tells listeners
                                        // the buffer is empty. The track is no longer Playing
                                        // afterwards, so this runs once per finished utterance.
                                        audioTrack.Pause();
                                        if (!string.IsNullOrEmpty(voiceEdgeSoundFile))
                                        {
                                            //効果音を再生
                                            Plugin.XamarinUtil.Logging.EventLogger.LogTrace("GalrinorXamarinSDK", $"Play Voice Edge Sound.");
                                            using (var cts = new CancellationTokenSource())
                                            {
                                                await PlatformPlayAlertAsync(voiceEdgeSoundFile, cts.Token);
                                            }
                                        }
                                        // Raised after the voice-edge sound has finished playing.
                                        PlayBufferEmpty?.Invoke(this, new EventArgs());
                                    }
                                }
                                catch (Exception e)
                                {
                                    Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.PlayBufferEmptyイベント内でエラーが発生。" + e.Message, e);
                                }
                            }
                            else
                            {
                                // The first empty iteration while the track is still draining
                                // starts the clock for IsPlayCompleted's time limits.
                                if (audioTrack.WaitStartTimeHalComplete == null) audioTrack.WaitStartTimeHalComplete = DateTime.Now;
                            }
                            await Task.Delay(25);
                            continue;
                        }
                        audioTrack.WaitStartTimeHalComplete = null;

                        // With play off, taken chunks are dropped without being written, so the
                        // buffer still drains.
                        if (PlatformPlayOn)
                        {
                            // 必要に応じて再生アップデート
                            if (audioTrack.PlayState != PlayState.Playing) audioTrack.Play();

                            // Routing uses the cached choice, and assigning the same value keeps
                            // the track's preferred device.
                            audioTrack.OutAudioDeviceType = SelectOutAudioDeviceType(true);

                            playSignals.Clear();

                            // The cached headset state avoids an audio system query for every
                            // chunk.
                            var filteredPlaySignal = FilterPlayPcm(playSignal, PlatformHeadsetPluggedInCache);
                            playSignals.Add(filteredPlaySignal);

                            //発話開始要求を受けて生成された再生バッファの音声の末尾に無音（ノイズ的な物が乗っていても）を用意してやる処理
                            bool voiceEdge = false;
                            // A chunk that is not a whole multiple of the default take size, while
                            // the buffer is not buffering, marks the end of an utterance. With a
                            // take size of 160, a chunk of 100 leaves remainder 100 and marks an
                            // edge; a chunk of 320 leaves 0 and does not.
                            if ((playSignal.Length % _playBuffer.DefaultTakeSizeInShorts > 0) && !_playBuffer.IsBuffering)
                            {
                                voiceEdge = true;
                            }

                            //発話開始要求を受けて生成された再生バッファに対するフィルタ
                            if (voiceEdge && _spectralSubtractor != null)
                            {
                                Plugin.XamarinUtil.Logging.EventLogger.LogStartMedhot("_spectralSubtractor.Reset()");
                                // The chunk was already filtered above, so this reset clears the
                                // subtractor's state for the next utterance.
                                _spectralSubtractor.Reset();
                                Plugin.XamarinUtil.Logging.EventLogger.LogEndMedhot("_spectralSubtractor.Reset()");
                            }

                            //Volumeを調整する 停止系はイベントで発生させたほうがスマートだけど・・
                            int volLevel = AudioManagerEx.GetStreamVolume(GetCurrentPlayStream());
                            // Volume and equalizer are reapplied only when the stream volume index
                            // changes.
                            if (volLevel != curVolumeLevel)
                            {
                                curVolumeLevel = volLevel;
                                ResetAudioTrackVolume(_audioEffect.Play);
                            }

                            for (int i = 0; i < playSignals.Count; i += 1)
                            {
                                // For an utterance end, the last signal is written with edge set,
                                // which pads it with silence and waits about the output latency
                                // before the loop continues.
                                await audioTrack.WriteAsync(
                                    filteredPlaySignal, 
                                    voiceEdge && i == playSignals.Count - 1
                                );

                                try
                                {
                                    AudioPlayed?.Invoke(this, new AudioEventArgs(filteredPlaySignal, filteredPlaySignal));
                                }
                                catch (Exception e)
                                {
                                    Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.AudioPlayedイベント内でエラーが発生。" + e.Message, e);
                                }
                            }
                        }
                    }
                }, cancellationToken);
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError("GalrinorXamarinSDK", "GalrinorAudioController.StartAudioPlayProcessAsync Error:" + e.Message, e);
            }

            // Runs after cancellation or a loop error; any failure here is ignored.
            try { audioTrack.Stop(); _playBuffer.Clear(); } catch { }
        }

        /// <summary>
        /// Returns the chunk with the record gain for sending, and through recFileSignal the
        /// original chunk with the record gain plus the play gain. For example, a record GainmB of
        /// 600 and a play GainmB of 300 give the result at 600 and recFileSignal at 900.
        /// </summary>
        private DiscreteSignal FilterRecordPcm(DiscreteSignal signal, bool isHeadsetMic, bool isMonitoringIncome, out DiscreteSignal recFileSignal, bool isHalfDuplexOn)
        {
            var result = signal;
            recFileSignal = result;
            // Without settings, both outputs are the unchanged input.
            if (_audioEffect == null) return result;

            //録音音量調整
            var recParam = _audioEffect.Record;
            var recGainmB = (HeadsetPluggedIn) ? recParam.HeadsetPluggedInGainmB : recParam.GainmB;
            if (isMonitoringIncome)
            {
                // Monitoring overrides the record gain with 3000, and full duplex uses the IP
                // gains; each non-monitoring case has a headset variant.
                recGainmB = 3000;
            }
            else if (!isHalfDuplexOn)
            {
                recGainmB = (HeadsetPluggedIn) ? recParam.HeadsetPluggedInGainmBForIP : recParam.GainmBForIP;
            }
            _recVolumeFilter.Gainmb = recGainmB;
            result = _recVolumeFilter.ApplyTo(result, recParam.McGainControlSimple, recParam.McGainControl);

            //送信側で再生音量調整
            var playParam = _audioEffect.Play;
            var playGainmB = recGainmB + playParam.GainmB;
            // The same _recVolumeFilter is reused with a new Gainmb, so the two applications must
            // stay in this order; the second one starts again from the unfiltered signal.
            _recVolumeFilter.Gainmb = playGainmB;
            recFileSignal = _recVolumeFilter.ApplyTo(signal, playParam.McGainControlSimple, playParam.McGainControl);

            return result;
        }

        private DiscreteSignal FilterPlayPcm(DiscreteSignal signal, bool isEarphone)
        {
            var result = signal;
            if (_audioEffect == null) return result;

            //LowShelfEQ
            if (_playLowShelfFilter != null)
                result = _playLowShelfFilter.ApplyTo(result);

            //Peaking EQ
            if (_playPeakFilter != null)
                result = _playPeakFilter.ApplyTo(result);

            //High Shelf EQ
            if (_playHighShelfFilter != null)
                result = _playHighShelfFilter.ApplyTo(result);

            //音量調整を行う
            var playParam = _audioEffect.Play;
            // Filter order is low shelf, peak, high shelf, volume, then noise subtraction.
            int gainmB = playParam.GainmB;
            _playVolumeFilter.Gainmb = gainmB;
            result = _playVolumeFilter.ApplyTo(result, playParam.McGainControlSimple, playParam.McGainControl);

            //スペクトルサブトラクターによってノイズフィルターをかける
            if (_spectralSubtractor != null)
                result = _spectralSubtractor.ApplyTo(result);

            return result;
        }

        private static DiscreteSignal FilterAlertPcm(DiscreteSignal signal, SoundSetting soundSetting)
        {
            var result = signal;
            if (soundSetting == null) return result;
            int gainmB = 0;
            // Alert gain follows the speakerphone state at play time: SpeakerPhoneOnGainmB when it
            // is on, GainmB otherwise. Null settings leave the sound unchanged.
            if (AudioManagerEx.SpeakerphoneOn) //スピーカーフォン有効
            {
                gainmB = soundSetting.SpeakerPhoneOnGainmB;
            }
            else
            {
                gainmB = soundSetting.GainmB;
            }
            _alertVolumeFilter.Gainmb = gainmB;
            result = _alertVolumeFilter.ApplyTo(result, true, false);

            return result;
        }

        /// <summary>
        /// オーディオトラック音量をストリーム音量に追随させる
        /// </summary>
        /// <param name="param"></param>
        private void ResetAudioTrackVolume(PlaySetting param)
        {
            // Track gain comes from the stream's volume index and is forced to 0 in silent or
            // vibrate mode unless output goes to the earpiece.
            var outDeviceType = SelectOutAudioDeviceType();
            var stream = GetCurrentPlayStream();
            float gain = AudioManagerEx.GetStreamVolume(stream);
            var level = AudioManagerEx.GetStreamVolume(stream);


            if (outDeviceType != OutAudioDeviceType.BuiltinEarpiece)
            {
                if (AudioManagerEx.RingerMode == RingerMode.Vibrate || AudioManagerEx.RingerMode == RingerMode.Silent)
                {
                    gain = 0;
                }
            }

            PlatformEqualizerSetting platformEqualizerSetting = null;

            // With McPlayEqualizer, the profile for the chosen output supplies bands for the
            // current volume index. Otherwise all bands are reset to 0.
            if (param.McPlayEqualizer)
            {
                switch (outDeviceType)
                {
                    case OutAudioDeviceType.BuiltinEarpiece:
                        platformEqualizerSetting = param.PlatformEarpieceEqualizer;
                        break;
                    case OutAudioDeviceType.Headset:
                        platformEqualizerSetting = param.PlatformHeadsetEqualizer;
                        break;
                    case OutAudioDeviceType.BuiltinSpeaker:
                        platformEqualizerSetting = param.PlatformSpeakerEqualizer;
                        break;
                }
            }

            lock (_audioTrackSync)
            {
                // The check sits inside the lock, so the track cannot be released between the
                // check and its use.
                if (_audioTrack == null) return;

                _audioTrack.SetVolume(gain);

                if (platformEqualizerSetting != null)
                    _audioTrack.SetEqualizer(platformEqualizerSetting.GetBands(level));
                else
                    _audioTrack.SetEqualizer(null);
            }
        }

        /// <summary>
        /// 現在の再生ストリームを返す
        /// </summary>
        /// <returns></returns>
        private Android.Media.Stream GetCurrentPlayStream()
        {
            // Music when no voice track exists, for example for alerts outside a session.
            Android.Media.Stream stream = Android.Media.Stream.Music;
            if (_audioTrack != null)
            {
                stream = _audioTrack.StreamType;
            }

            return stream;
        }
        #endregion

        #region 低レベル 初期化
        /// <summary>
        /// async void, so Initialize returns at the first await while the configured sounds and the
        /// noise sample keep loading. A failure in either stage is logged and skips the rest of
        /// that stage.
        /// </summary>
        private async void PlatformInitialize(AudioSetting audioEffect)
        {
            _audioEffect = audioEffect;
            try
            {
                if (audioEffect.Sound != null && audioEffect.Sound.SoundFiles != null)
                {
                    foreach (var sound in audioEffect.Sound.SoundFiles)
                    {
                        // Files load one after another, and the first failure stops loading the
                        // rest.
                        await TakeSoundAsync(sound.Filename);
                    }
                }
            }
            catch (Exception e)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("GalrinorXamarinSDK", "効果音の読み込みに失敗しました。" + e.Message);
            }

            try
            {
                if (audioEffect.Play != null && audioEffect.Play.NoiseReduction != null)
                {
                    //NSG
                    DiscreteSignal noise = await TakeSoundAsync(audioEffect.Play.NoiseReduction.NoiseSampleFilename);
                    // The subtractor is built from the noise sample with the parameters 1024 and
                    // 410.
                    _spectralSubtractor = new SpectralSubtractor(noise, 1024, 410);
                }
            }
            catch (Exception e)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("GalrinorXamarinSDK", "ノイズサンプルの読み込みに失敗しました。" + e.Message);
            }

            // When a SCO headset is already connected at initialization, the SCO mode is put in
            // place here.
            if (PlatformGetHeadsetHasBluetoothSco())
            {
                //BluetoothHead接続時のモードのセット（要求時にやると押し出し感が出るので先に設定）
                PlatformSetBluetoothSco(true);
            }
        }

        private static async Task<DiscreteSignal> TakeSoundAsync(string filename)
        {
            var wav = await ReadAppPackageWavFileAsync(filename);
            // Mixes all channels of the cached WAV into one signal by averaging.
            return wav[Channels.Average];
        }

        private static async Task<byte[]> TakeSoundFileAsync(string filename)
        {
            // Each file is loaded once; later calls return the same cached array.
            if (!_soundFiles.ContainsKey(filename))
            {
                var bytes = await ReadAppPackageFileAsync(filename);
                _soundFiles[filename] = bytes;
            }
            return _soundFiles[filename];
        }

        private static async Task<byte[]> ReadAppPackageFileAsync(string filename)
        {
            var result = new List<byte>();
            var buf = new byte[1024];
            using (var stream = await FileSystem.OpenAppPackageFileAsync(filename))
            {
                while (true)
                {
                    // Appends whole 1024-byte blocks until a read returns fewer bytes; that
                    // partial block is copied and ends the loop. For example, a 2500-byte file is
                    // read as 1024, 1024 and 452 bytes.
                    var readSize = await stream.ReadAsync(buf, 0, buf.Length);
                    if (readSize < buf.Length)
                    {
                        var low = new byte[readSize];
                        System.Array.Copy(buf, low, readSize);
                        result.AddRange(low);
                        break;
                    }
                    result.AddRange(buf);
                }
            }

            return result.ToArray();
        }

        private static async Task<WaveFile> ReadAppPackageWavFileAsync(string filename)
        {
            using (var file = await FileSystem.OpenAppPackageFileAsync(filename))
            {
                WaveFile ret;
                // The package file is opened on every call but parsed only the first time; the
                // parsed WaveFile is cached statically and shared.
                if (_sounds.ContainsKey(filename))
                {
                    ret = _sounds[filename];
                }
                else
                {
                    using (var stream = new MemoryStream())
                    {
                        file.CopyTo(stream);
                        stream.Position = 0;
                        ret = new WaveFile(stream, true);
                        _sounds[filename] = ret;
                    }
                }
                return ret;
            }
        }
        #endregion
    }
}
