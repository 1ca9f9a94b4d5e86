/*
 * Plays short PCM notification tones and spoken announcement clips through one static AudioTrack
 * shared by all instances. Load first tears down any previous track. It then reads the chosen WAV
 * resource into memory and builds a mono 16-bit track at 8000 Hz for tones or 44100 Hz for
 * announcements. For emergency tones it also saves the music stream volume and raises it to the
 * maximum. Play writes the samples after the WAV header on a worker task and repeats emergency
 * tones until UnLoad or a new Load replaces the track. UnLoad releases the track, restores the
 * saved volume after an emergency, and clears the flags that CurrentPlaying reads. Play does
 * nothing until Load has created a track.
 */
using Android.Content;
using Android.Content.Res;
using Android.Media;
using Plugin.XamarinUtil.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Application = Android.App.Application;
using Stream = Android.Media.Stream;

namespace Galrinor.Droid.Media
{
    /// <summary>
    /// 通知音を再生する実装
    /// </summary>
    public class SignalPlayer : ISignalPlayer
    {
        /// <summary>この値が変わるとき、コントロールに通知して自動音量調整を行うか、動的に判定する必要がある。</summary>
        const int SamplingRate = 8000;
        /// <summary>
        /// The rate is fixed when the track is built in Load. The header is skipped and nothing is
        /// resampled, so a clip plays correctly only if it was recorded at this rate.
        /// </summary>
        const int SamplingRateForAnnounce = 44100;

        /// <summary>
        /// Static, so this state is shared by all instances. Null means nothing is loaded, which
        /// CurrentPlaying reports as None.
        /// </summary>
        private static bool? _isEmergency;
        /// <summary>
        /// Load sets this flag together with _isEmergency, and UnLoad clears both together.
        /// </summary>
        private static bool? _isAnnounce;
        /// <summary>
        /// Load builds a new track only while this is null. UnLoad at the start of Load always
        /// nulls it, so each Load gets a track at the rate that matches its clip.
        /// </summary>
        private static AudioTrack _audioTrack;
        /// <summary>
        /// Music stream volume saved before an emergency tone raises it, restored in UnLoad. Unlike
        /// the track and flags, it belongs to the instance.
        /// </summary>
        private int _currentVolume;
        /// <summary>
        /// The whole WAV file including its 44-byte header, which Play skips when writing.
        /// </summary>
        private byte[] _wavData;

        public PlayMode CurrentPlaying
        {
            get
            {
                // Emergency takes priority over announce. For example, emergency false with
                // announce true gives Announce, both false gives Other, and no load gives None.
                if (_isAnnounce.HasValue && _isEmergency.HasValue)
                {
                    if (_isEmergency.Value)
                    {
                        return PlayMode.Emergency;
                    }
                    else if (_isAnnounce.Value)
                    {
                        return PlayMode.Announce;
                    }
                    else if (!_isAnnounce.Value && !_isEmergency.Value)
                    {
                        return PlayMode.Other;
                    }
                    else
                    {
                        return PlayMode.Other;
                    }
                }
                return PlayMode.None;
            }
        }

        /// <summary>
        /// シグナルデータの読み込み
        /// </summary>
        /// <param name="type"></param>
        /// <param name="filePathForAnnounce"></param>
        public void Load(SignalType type, string filePathForAnnounce = null)
        {
            // UnLoad runs first so that a previous emergency volume is restored before a new one
            // is saved and the old track is released.
            UnLoad();
            var audioManager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
            // A non-empty path selects announcement mode, and announcements never count as an
            // emergency.
            _isAnnounce = !string.IsNullOrEmpty(filePathForAnnounce);

            if (!_isAnnounce.Value)
            {
                _isEmergency = type == SignalType.Emergency;
                // Emergency maps to emr, Sig02 to sig02 and Sig01 to sig01. Every other type falls
                // through to sig06.
                var resId = type == SignalType.Emergency ? Resource.Raw.emr :
                            type == SignalType.Sig02 ? Resource.Raw.sig02 :
                            type == SignalType.Sig01 ? Resource.Raw.sig01 :
                            Resource.Raw.sig06;

                _wavData = LoadData(resId);
            }
            else
            {
                _isEmergency = false;
                // The path is not opened as a file. GetAnnounceFileId matches its name against
                // bundled raw resources.
                _wavData = LoadData(GetAnnounceFileId(filePathForAnnounce));
            }

            if (_audioTrack == null)
            {
                CreateAudioTrack(audioManager, _isAnnounce.Value ? SamplingRateForAnnounce : SamplingRate);
                // Routing to the built-in speaker is applied only when a track is created, before
                // anything is played.
                if (Settings.AlwaysBuiltinSpeaker)
                {
                    SetPreferredDevice(audioManager, AudioDeviceType.BuiltinSpeaker);
                }
            }

            if (_isEmergency.Value)
            {
                // The volume is saved before being raised to the stream maximum. Flags 0 changes
                // it without showing the system volume UI.
                _currentVolume = audioManager.GetStreamVolume(Stream.Music);
                audioManager.SetStreamVolume(Stream.Music, audioManager.GetStreamMaxVolume(Stream.Music), 0);
            }
        }

        /// <summary>
        /// シグナルデータの再生
        /// </summary>
        public void Play()
        {
            if (_audioTrack != null)
            {
                // The captured track lets the repeat loop notice when Load or UnLoad has swapped
                // the static track and stop.
                var track = _audioTrack;
                Task.Run(async () =>
                {
                    try
                    {
                        _audioTrack.Play();
                        // Offset 44 skips the WAV header. Play, the blocking stream-mode Write,
                        // Stop and Flush make up one pass over the clip.
                        _audioTrack.Write(_wavData, 44, _wavData.Length - 44);
                        _audioTrack.Stop();
                        _audioTrack.Flush();

                        // 非常通話時は、無限ループで再生する
                        if (_isEmergency.HasValue && _isEmergency.Value)
                        {
                            // Each further pass waits 1200 ms first. The loop ends once UnLoad
                            // clears _isEmergency or the static track no longer matches the
                            // captured one.
                            while (_audioTrack == track && _isEmergency.HasValue && _isEmergency.Value)
                            {
                                await Task.Delay(1200);

                                track.Play();
                                track.Write(_wavData, 44, _wavData.Length - 44);
                                track.Stop();
                                track.Flush();
                            }
                        }
                    }
                    catch
                    {
                        // 例外を無視する
                    }
                });
            }
        }

        /// <summary>
        /// シグナルデータの開放
        /// </summary>
        public void UnLoad()
        {
            if (_audioTrack != null)
            {
                // Errors from Stop, Release and Dispose are swallowed so the reference is still
                // cleared below.
                try
                {
                    _audioTrack.Stop();
                    _audioTrack.Release();
                    _audioTrack.Dispose();
                }
                catch
                {
                    // 例外を無視する
                }
                _audioTrack = null;
            }

            if (_isEmergency.HasValue && _isEmergency.Value)
            {
                // 音量を設定に戻す
                var audioManager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
                // This restores the volume that the same instance's Load saved before raising it.
                audioManager.SetStreamVolume(Stream.Music, _currentVolume, 0);
            }
            // Clearing both flags makes CurrentPlaying report None and ends any running emergency
            // loop.
            _isEmergency = null;
            _isAnnounce = null;
        }

        /// <summary>
        /// 音声ファイルを開く
        /// </summary>
        /// <param name="resId"></param>
        /// <returns></returns>
        private byte[] LoadData(int resId)
        {
            byte[] buf = null;
            // The resource is opened as a descriptor only to learn its length and size the buffer,
            // then reopened below as a stream to read the bytes.
            using (AssetFileDescriptor fd = Application.Context.Resources.OpenRawResourceFd(resId))
            {
                buf = new byte[fd.Length];
                fd.Close();
            }

            using (var stream = Application.Context.Resources.OpenRawResource(resId))
            {
                stream.Read(buf);
                stream.Close();
            }
            return buf;
        }

        /// <summary>
        /// 音声ファイルを開く
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private byte[] LoadData(string filePath)
        {
            byte[] buf = null;
            try
            {
                // This reads a file from the app package synchronously by blocking on the async
                // calls. Any failure returns null instead of throwing.
                using (var stream = Microsoft.Maui.Storage.FileSystem.Current.OpenAppPackageFileAsync(filePath).Result)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyToAsync(ms).Wait();
                        buf = ms.ToArray();
                        ms.Close();
                    }
                    stream.Close();
                }
            }
            catch { }
            return buf;
        }

        private void CreateAudioTrack(AudioManager audioManager, int samplingRate)
        {
            // The buffer is four times the platform minimum for this rate in mono 16-bit. Stream
            // mode lets Play start the track and then feed it data.
            int minSize = AudioTrack.GetMinBufferSize(samplingRate, ChannelOut.Mono, Encoding.Pcm16bit);
            _audioTrack = new AudioTrack.Builder()
                .SetAudioAttributes(new AudioAttributes.Builder()
                    .SetContentType(AudioContentType.Music)
                    .SetUsage(AudioUsageKind.Media)
                    .SetLegacyStreamType(Stream.Music)
                    .Build())
                .SetAudioFormat(new AudioFormat.Builder()
                    .SetEncoding(Encoding.Pcm16bit)
                    .SetSampleRate(samplingRate)
                    .SetChannelMask(ChannelOut.Mono)
                    .Build())
                .SetTransferMode(AudioTrackMode.Stream)
                .SetBufferSizeInBytes(minSize * 4)
                .SetSessionId(audioManager.GenerateAudioSessionId())
                .Build();
        }

        /// <summary>
        /// AudioTrackに出力先を指定する
        /// </summary>
        /// <param name="audioManager"></param>
        /// <param name="type"></param>
        private void SetPreferredDevice(AudioManager audioManager, AudioDeviceType type)
        {
            // The method returns early when the track already prefers a device of this type.
            if (_audioTrack.PreferredDevice != null && _audioTrack.PreferredDevice.Type == type)
            {
                return;
            }

            // If no output of this type exists, FirstOrDefault yields null, and passing null
            // clears any preferred device.
            var device = audioManager.GetDevices(GetDevicesTargets.Outputs).FirstOrDefault(p => p.Type == type);
            _audioTrack.SetPreferredDevice(device);
        }

        /// <summary>
        /// announceファイル名→ファイルIDの取得
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private int GetAnnounceFileId(string name)
        {
            // Names must match exactly, including case. Any name not listed returns -1.
            switch (name)
            {
                case "chat.wav":
                    return Resource.Raw.chat;
                case "shirei.wav":
                    return Resource.Raw.shirei;
                case "k_shirei.wav":
                    return Resource.Raw.k_shirei;
                case "issei.wav":
                    return Resource.Raw.issei;
                case "k_issei.wav":
                    return Resource.Raw.k_issei;
                case "kobetsu.wav":
                    return Resource.Raw.kobetsu;
                case "k_kobetsu.wav":
                    return Resource.Raw.k_kobetsu;
                case "phone.wav":
                    return Resource.Raw.phone;
                case "group.wav":
                    return Resource.Raw.group;
                case "k_group.wav":
                    return Resource.Raw.k_group;
                case "channel.wav":
                    return Resource.Raw.channel;
                case "k_channel.wav":
                    return Resource.Raw.k_channel;
                case "shuhen.wav":
                    return Resource.Raw.shuhen;
                case "k_shuhen.wav":
                    return Resource.Raw.k_shuhen;
                case "monitoring.wav":
                    return Resource.Raw.monitoring;

                case "_00.wav":
                    return Resource.Raw._00;
                case "_01.wav":
                    return Resource.Raw._01;
                case "_02.wav":
                    return Resource.Raw._02;
                case "_03.wav":
                    return Resource.Raw._03;
                case "_04.wav":
                    return Resource.Raw._04;
                case "_05.wav":
                    return Resource.Raw._05;
                case "_06.wav":
                    return Resource.Raw._06;
                case "_07.wav":
                    return Resource.Raw._07;
                case "_08.wav":
                    return Resource.Raw._08;
                case "_09.wav":
                    return Resource.Raw._09;
                case "sharp.wav":
                    return Resource.Raw.sharp;
                case "kome.wav":
                    return Resource.Raw.kome;

                default:
                    return -1;
            }
        }
    }
}
