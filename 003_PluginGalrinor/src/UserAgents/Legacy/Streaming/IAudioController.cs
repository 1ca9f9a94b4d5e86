using Plugin.Galrinor.Audio;
using System;
using System.Threading.Tasks;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// Device-side audio I/O: routing, playback and recording, VAD and Bluetooth SCO.
    /// </summary>
    internal interface IAudioController
    {
        event EventHandler<EventArgs> PlayBufferEmpty;

        event EventHandler<AudioEventArgs> AudioPlayed;
        event EventHandler<AudioEventArgs> AudioRecorded;
        event EventHandler<EventArgs> RecordingOnChanged;
        event EventHandler<VadEventArgs> VadChanged;

        bool HeadsetPluggedIn { get; }
        bool WiredHeadsetPluggedIn { get; }
        /// <summary>
        /// The value is in the same unit the caller passes in MaxWaitTimeHALComplete; it is not
        /// converted.
        /// </summary>
        void SetMaxWaitTimeHALComplete(long time);
        /// <summary>
        /// 再生中かどうか
        /// </summary>
        bool PlayOn { get; }

        /// <summary>
        /// 録音中かどうか
        /// </summary>
        bool RecordingOn { get; }

        Boolean VadOn { get; }

        /// <summary>
        /// 初期化を行う
        /// </summary>
        /// <param name="volumeAdjuster"></param>
        void Initialize(AudioSetting volumeAdjuster);

        /// <summary>
        /// 再生・録音遅延時間[ms]
        /// </summary>
        int RecordingDelay { get; }

        /// <summary>
        /// 出力デバイスの種別
        /// </summary>
        OutAudioDeviceType OutAudioDeviceType { get; set; }

        /// <summary>
        /// 使用するデバイスを選択する
        /// </summary>
        /// <returns></returns>
        OutAudioDeviceType SelectOutAudioDeviceType(bool useCache = false);

        /// <summary>
        /// 開始前の下準備を行う
        /// </summary>
        void PrepareStart();

        /// <summary>
        /// 開始する
        /// </summary>
        /// <param name="playBuffer"></param>
        /// <param name="recordBuffer"></param>
        /// <param name="isMonitoringIncome"></param>
        Task StartAsync(AudioPlayBuffer playBuffer, AudioRecordBuffer recordBuffer, bool useEarSpeaker, string startSound, string recordStartSound, string voiceEdgeSound, bool isMonitoringIncome, bool isHalfDuplexOn);

        /// <summary>
        /// 終了する
        /// </summary>
        void Stop(string endSound);

        /// <summary>
        /// 再生のオンオフを設定する
        /// </summary>
        /// <param name="on"></param>
        void SetPlay(bool on);

        /// <summary>
        /// 録音のオンオフを設定する
        /// </summary>
        /// <param name="on"></param>
        void SetRecording(bool on);

        void SetVad(Boolean on);

        /// <summary>
        /// Bluetooth SCOのオンオフを設定する
        /// </summary>
        /// <param name="on"></param>
        void SetBluetoothSco(bool on);

        /// <summary>
        /// ヘッドセットはblutethoot scoを使用するか
        /// </summary>
        /// <returns></returns>
        bool GetHeadsetHasBluetoothSco();

        /// <summary>
        /// 端末がラウドネス効果を持っているか
        /// </summary>
        /// <returns></returns>
        bool HasLoudnessEnhancer();

        /// <summary>
        /// AGCが利用できるかどうか
        /// </summary>
        /// <returns></returns>
        bool HasRecordGainControl();

        /// <summary>
        /// Can be cancelled through the token, for example when a call starts during an alert.
        /// </summary>
        Task PlayAlertAsync(string filename, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// 再生を開始
        /// </summary>
        void StartPlay();
        /// <summary>
        /// 音声出力を停止
        /// </summary>
        void StopPlay();

        /// <summary>
        /// 録音を開始
        /// </summary>
        void StartRecord();
        /// <summary>
        /// 音声取り込みを停止
        /// </summary>
        void StopRecord();
    }
}
