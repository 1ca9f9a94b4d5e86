/*
 * Connects a network transport to the platform audio controller for one call. Received voice
 * packets are optionally AES-decrypted, trimmed and pushed into a play buffer. Recorded audio
 * collects in a record buffer and is then drained, optionally encrypted, and sent over the
 * transport. PrepareStart must run before StartAsync because it sizes the play buffer, picks the
 * send packet format and wires the transport; Stop unwires the transport and clears both buffers,
 * and both buffers share one G729c codec instance. In half-duplex mode a listening flag is set
 * when audio plays and cleared when the play buffer runs dry, and it keeps voice activity from
 * opening the mic while the other side's audio is playing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Plugin.XamarinUtil.Logging;
using Plugin.Galrinor.Audio.Codecs;
using Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    internal class AudioStream : IAudioStream
    {
        public event EventHandler<SpeakerChangedEventArgs> SpeakerChanged;
        public event EventHandler<EventArgs> PlayBufferEmpty;
        public event EventHandler<EventArgs> Batting;
        public event EventHandler<MicChangingEventArgs> MicChanging;

        public AudioStreamStatus Status { get; private set; }
        public bool HeadsetPluggedIn { get { return _audioController.HeadsetPluggedIn; } }
        public bool WiredHeadsetPluggedIn { get { return _audioController.WiredHeadsetPluggedIn; } }
        public bool SupportLoudness { get { return _audioController.HasLoudnessEnhancer(); } }
        public bool MicOn { get { return _audioController.RecordingOn; } }
        public bool IsListening { get { return _isListening; } }

        /// <summary>
        /// _micSync serialises SetMic calls. _isListeningSync guards _isListening, which
        /// StartAsync, Stop and the audio controller's play callbacks all write.
        /// </summary>
        private object _micSync = new object();
        private object _isListeningSync = new object();

        /// <summary>
        /// Handlers are attached once per instance. The record buffer's Added event drives sending.
        /// The controller's callbacks drive the listening state and feed the recording file
        /// manager.
        /// </summary>
        public AudioStream(ushort userAgentCd, IRecordingFileManager recordingFileManager, SendVoicePacketFormatVersion sendVoicePacketFormat, IAudioController audioController)
        {
            _userAgentCd = userAgentCd;

            _g729 = new G729c();
            _playBuffer = new AudioPlayBuffer(_g729);
            _recordBuffer = new AudioRecordBuffer(_g729, userAgentCd, sendVoicePacketFormat);
            _recordBuffer.Added += OnRecordBufferAdded;
            _playBuffer.SpeakerChanged += OnSpeakerChanged;

            _recordingFileManager = recordingFileManager;

            _audioController = audioController;
            _audioController.PlayBufferEmpty += OnPlayBufferEmpty;
            _audioController.AudioPlayed += OnAudioControllerAudioPlayed;
            _audioController.AudioRecorded += OnAudioControllerAudioRecorded;
            _audioController.RecordingOnChanged += OnRecordingOnChanged;
            _audioController.VadChanged += OnVadChanged;
        }

        /// <summary>
        /// Detaches only the handlers attached in the constructor. It does not stop the controller
        /// or clear the buffers.
        /// </summary>
        public void Dispose()
        {
            _audioController.PlayBufferEmpty -= OnPlayBufferEmpty;
            _audioController.AudioPlayed -= OnAudioControllerAudioPlayed;
            _audioController.AudioRecorded -= OnAudioControllerAudioRecorded;
            _audioController.RecordingOnChanged -= OnRecordingOnChanged;
            _audioController.VadChanged -= OnVadChanged;
            _playBuffer.SpeakerChanged -= OnSpeakerChanged;

        }

        public void PrepareStart(ITransport transport, int audioBlockSize, int playBufferSize1, int playBufferSize2, int playBufferSize3,
                                     AesKey aesKey)
        {
            _aesKey = aesKey;
            // A non-null key switches on AES for both send and receive and forces the send format
            // to Fmt3. Without a key the record buffer's default format is restored, so Fmt3 from
            // an earlier encrypted session does not carry over.
            if (aesKey != null)
            {
                _aes = new AesCryptgraphy();
                _recordBuffer.VoicePacketFormat = SendVoicePacketFormatVersion.Fmt3;
            }
            else
            {
                _recordBuffer.VoicePacketFormat = _recordBuffer.DefaultVoicePacketFormat;
            }
            // パケット取得準備
            _playBuffer.Start(audioBlockSize, playBufferSize1, playBufferSize2, playBufferSize3);
            // 送信パケット作成準備
            _recordBuffer.VoicePacketAudioBlockSize = audioBlockSize;

            // Handlers move only when the transport instance changes, so calling PrepareStart
            // again with the same transport does not subscribe twice.
            if (this._transport != transport)
            {
                // イベント紐付け変更
                if (this._transport != null)
                {
                    this._transport.Recieved -= OnVoicePacketRecieved;
                    this._transport.Batting -= OnVoicePacketBatting;
                }
                this._transport = transport;
                _transport.Recieved += OnVoicePacketRecieved;
                _transport.Batting += OnVoicePacketBatting;
            }

            // 録音バッファのクリア
            _recordBuffer.Clear();

            // 音声再生/録音準備
            _audioController.PrepareStart();

        }

        /// <summary>
        /// Runs start-up on a thread-pool thread and completes once the controller has started.
        /// Status becomes Started and listening is reset before the controller starts. Playback is
        /// enabled last.
        /// </summary>
        public async Task StartAsync(bool halfDuplexOn, bool useEarSpeaker, string startSound, string recordStartSound, string voiceEdgeSound, bool isMonitoringIncome)
        {
            await Task.Run(async () =>
            {
                PMonLog.Start();
                this._halfDuplexOn = halfDuplexOn;
                this.Status = AudioStreamStatus.Started;
                lock (_isListeningSync)
                {
                    this._isListening = false;
                }
                await _audioController.StartAsync(_playBuffer, _recordBuffer, useEarSpeaker, startSound, recordStartSound, voiceEdgeSound, isMonitoringIncome, _halfDuplexOn);
                _audioController.SetPlay(true);
            });
        }

        /// <summary>
        /// Detaches from the transport and nulls it first, which ends a running send loop in
        /// OnRecordBufferAdded at its next pass. It then stops the controller and empties both
        /// buffers. The AES instance is disposed only when a key was in use, and PrepareStart
        /// creates a new one for the next encrypted session.
        /// </summary>
        public void Stop(string endSound)
        {
            PMonLog.Stop();
            ITransport transport = _transport;
            if (transport != null)
            {
                transport.Recieved -= OnVoicePacketRecieved;
                transport.Batting -= OnVoicePacketBatting;
            }
            _transport = null;
            this.Status = AudioStreamStatus.Stopped;
            _audioController.Stop(endSound);
            _playBuffer.Clear();
            _recordBuffer.Clear();
            if (_aesKey != null)
            {
                _aes?.Dispose();
            }
            lock (_isListeningSync)
            {
                _isListening = false;
            }
        }

        /// <summary>
        /// Vad only enables detection, and OnVadChanged then switches recording per speech event.
        /// For On or Off the call returns early only when the mic already matches and VAD is off.
        /// Otherwise VAD is turned off before recording is set, so leaving Vad mode always takes
        /// effect.
        /// </summary>
        public void SetMic(MicOnSettings setting)
        {
            lock (_micSync)
            {
                if (setting == MicOnSettings.Vad)
                {
                    _audioController.SetVad(true);
                    this.VadOn = true;
                }
                else
                {
                    bool isOn = setting == MicOnSettings.On;
                    if (this.MicOn == isOn && !this.VadOn)
                    {
                        return;
                    }
                    EventLogger.LogTrace("GalrinorXamarinSDK", "AudioStream.SetMic : " + setting.ToString());
                    this.VadOn = false;
                    _audioController.SetVad(false);
                    _audioController.SetRecording(isOn);
                }
            };
        }

        /// <summary>
        /// Refuses only in half-duplex mode while the other side's audio is playing. OnVadChanged
        /// consults it; SetMic does not.
        /// </summary>
        private bool CanMicOn()
        {
            if (this._halfDuplexOn && this.IsListening)
            {
                EventLogger.LogTrace("GalrinorXamarinSDK", "AudioStream.SetMic NG: 相手が話し中");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// True while the mic is in VAD mode; OnVadChanged ignores speech events when it is false.
        /// </summary>
        private bool VadOn { get; set; }

        /// <summary>
        /// Subscriber exceptions are swallowed so they do not reach the controller that raised the
        /// change.
        /// </summary>
        private void OnRecordingOnChanged(object sender, EventArgs e)
        {
            try
            {
                this.MicChanging?.Invoke(this, new MicChangingEventArgs(this.MicOn));
            }
            catch
            {
                // 処理なし
            }
        }

        private void OnVadChanged(object sender, VadEventArgs e)
        {
            if (!this.VadOn)
            {
                return;
            }
            // Speech start turns recording on only if CanMicOn allows it; speech end always turns
            // it off.
            if (e.Speaking)
            {
                if (CanMicOn())
                {
                    _audioController.SetRecording(true);
                }
            }
            else
            {
                _audioController.SetRecording(false);
            }
        }

        /// <summary>
        /// Encrypted packets are decrypted and cut down before buffering. The end is set to header
        /// size plus the play buffer's block size, capped at the decrypted length, trailing zero
        /// bytes are dropped, and the voice part is rounded down to whole 10-byte units. Example:
        /// header 5, block 100, 112 bytes, zeros at 103 and 104. The end becomes 105, then 103,
        /// then 95 after removing 98 % 10 = 8, so bytes 0 to 94, header included, are queued. Plain
        /// packets are queued unchanged.
        /// </summary>
        private void OnVoicePacketRecieved(object sender, RecieveEventArgs e)
        {
            if (_aesKey != null)
            {
                byte[] data = _aes.Decrypt(e.Data, _aesKey.IV, _aesKey.Key);
                int voiceDataStartIndex = GalrinorAudioUtil.GetVoiceBlockHeaderSize(data);
                int voiceDataEndIndex = _playBuffer.VoicePacketAudioBlockSize + voiceDataStartIndex;
                if (voiceDataEndIndex > data.Length)
                {
                    voiceDataEndIndex = data.Length;
                }
                // The scan stops before index 0, so the first byte is never trimmed.
                for (int i = voiceDataEndIndex - 1; i > 0; i--)
                {
                    // 末尾からゼロ値を検索
                    if (data[i] != 0)
                    {
                        break;
                    }
                    voiceDataEndIndex--;
                }
                if ((voiceDataEndIndex - voiceDataStartIndex) % 10 != 0)
                {
                    voiceDataEndIndex -= (voiceDataEndIndex - voiceDataStartIndex) % 10;
                }
                byte[] d = new byte[voiceDataEndIndex];
                Array.Copy(data, 0, d, 0, voiceDataEndIndex);
                _playBuffer.Add(d);
                PMonLog.ReceiveVoice(d);
            }
            else
            {
                _playBuffer.Add(e.Data);
                PMonLog.ReceiveVoice(e.Data);
            }
        }

        private void OnVoicePacketBatting(object sender, EventArgs e)
        {
            this.Batting?.Invoke(this, e);
        }

        /// <summary>
        /// Drains the record buffer until Take returns an empty array, sending one packet per pass.
        /// The transport and buffer are re-read every pass so that Stop, which nulls the transport,
        /// ends the loop.
        /// </summary>
        private void OnRecordBufferAdded(object sender, EventArgs e)
        {
            while (true)
            {
                ITransport transport = _transport;
                AudioRecordBuffer recordBuffer = _recordBuffer;
                if (transport == null || recordBuffer == null)
                {
                    break;
                }
                byte[] data = recordBuffer.Take();
                if (data.Length == 0)
                {
                    break;
                }
                PMonLog.SendVoice(data);
                if (_aesKey != null)
                {
                    byte[] enc_data = _aes.Encrypt(data, _aesKey.IV, _aesKey.Key);
                    transport.Send(enc_data);
                }
                else
                {
                    transport.Send(data);
                }
            }
        }

        private void OnSpeakerChanged(object sender, SpeakerChangedEventArgs e)
        {
            this.SpeakerChanged?.Invoke(this, e);
        }

        /// <summary>
        /// In half-duplex mode an empty play buffer clears listening, so CanMicOn allows the mic
        /// again. Subscriber exceptions are logged and not rethrown.
        /// </summary>
        private void OnPlayBufferEmpty(object sender, EventArgs e)
        {
            EventLogger.LogTrace("GalrinorXamarinSDK", "AudioStream.OnPlayBufferEmpty()");
            if (this._halfDuplexOn)
            {
                lock (_isListeningSync)
                {
                    this._isListening = false;
                }
            }
            PMonLog.PlayBufferEmpty();
            try
            {
                this.PlayBufferEmpty?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                EventLogger.LogError("GalrinorXamarinSDK", "AudioStream.PlayBufferEmptyイベント内でエラーが発生しました。", ex, false);
            }
        }

        /// <summary>
        /// Recorded audio goes to the recording manager's out track and played audio to its in
        /// track.
        /// </summary>
        private void OnAudioControllerAudioRecorded(object sender, AudioEventArgs e)
        {
            _recordingFileManager.WriteOutAudio(e.AudioForRecordFile);
        }

        /// <summary>
        /// Each played block marks the stream as listening in half-duplex mode, which blocks VAD
        /// from turning the mic on until the next PlayBufferEmpty.
        /// </summary>
        private void OnAudioControllerAudioPlayed(object sender, AudioEventArgs e)
        {
            if (this._halfDuplexOn)
            {
                lock (_isListeningSync)
                {
                    this._isListening = true;
                }
            }
            _recordingFileManager.WriteInAudio(e.AudioForRecordFile);
        }


        private IAudioController _audioController;
        private ITransport _transport;

        private AudioPlayBuffer _playBuffer;
        private AudioRecordBuffer _recordBuffer;
        private IG729 _g729;
        /// <summary>
        /// A non-null _aesKey is the one switch for encryption on the send and receive paths;
        /// PrepareStart creates _aes alongside it.
        /// </summary>
        private AesKey _aesKey = null;
        private AesCryptgraphy _aes;
        private IRecordingFileManager _recordingFileManager;
        private ushort _userAgentCd;
        private bool _halfDuplexOn;
        private bool _isListening;
    }
}
