/*
 * Contract for a call's audio stream. PrepareStart hands it a streaming transport, a block size,
 * three play buffer sizes and an AES key. StartAsync begins audio with start and edge sounds, and
 * Stop ends it with an end sound.
 */
using System;
using System.Threading.Tasks;
using Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    internal interface IAudioStream
    {
        event EventHandler<SpeakerChangedEventArgs> SpeakerChanged;
        event EventHandler<EventArgs> PlayBufferEmpty;
        event EventHandler<EventArgs> Batting;
        event EventHandler<MicChangingEventArgs> MicChanging;
        AudioStreamStatus Status { get; }

        bool HeadsetPluggedIn { get; }

        bool WiredHeadsetPluggedIn { get; }

        bool SupportLoudness { get; }
        bool MicOn { get; }

        bool IsListening { get; }

        void PrepareStart(Transports.ITransport transport,
            int audioBlockSize,
            int playBufferSize1,
            int playBufferSize2,
            int playBufferSize3,
            AesKey aesKey);

        Task StartAsync(bool halfDuplexOn, bool useEarSpeaker, string startSound, string recordStartSound, string voiceEdgeSound, bool isMonitoringIncome);

        void Stop(string endSound);

        /// <summary>
        /// MicOnSettings.Vad selects the voice-activated mode, while Off and On set the microphone
        /// directly.
        /// </summary>
        void SetMic(MicOnSettings setting);
    }
}
