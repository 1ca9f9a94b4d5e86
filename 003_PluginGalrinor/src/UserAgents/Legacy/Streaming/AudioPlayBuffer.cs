using System;
using Plugin.Galrinor.Audio.Codecs;
using Plugin.Galrinor.Audio.Signals;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// 再生バッファ: joins the voice packets received through GalrinorVoicePacketBond, decodes them
    /// with G.729 and tells who speaks from the packets' UaCd.
    /// </summary>
    internal class AudioPlayBuffer
    {
        private const int _SAMPLING_RATE = 8000;
        private const int _FRAME_BYTES = 10;
        private const int _FRAME_SAMPLES = 80;

        public event EventHandler<SpeakerChangedEventArgs> SpeakerChanged;

        public AudioPlayBuffer(IG729 g729)
        {
            _g729 = g729;
        }

        /// <summary>
        /// G.729 bytes of one audio block (the block length in ms).
        /// </summary>
        public int VoicePacketAudioBlockSize { get; private set; } = Common.DEFAULT_PACKET_AUDIO_BLOCK_SIZE;

        /// <summary>
        /// Samples of one whole block. A take of another length is the end of an utterance.
        /// </summary>
        public int DefaultTakeSizeInShorts
        {
            get { return VoicePacketAudioBlockSize / _FRAME_BYTES * _FRAME_SAMPLES; }
        }

        public bool IsBuffering
        {
            get { return _bond.IsBuffering; }
        }

        public void Start(int audioBlockSize, int bufferSize1, int bufferSize2, int bufferSize3)
        {
            VoicePacketAudioBlockSize = audioBlockSize;
            _bond.Start(bufferSize1, bufferSize2, bufferSize3);
            _speaker = 0;
        }

        public void Add(byte[] packet)
        {
            _bond.Add(packet);
        }

        /// <summary>
        /// The next decoded audio, or an empty signal when none is ready.
        /// </summary>
        public DiscreteSignal Take()
        {
            byte[] frames;
            int size;
            ushort uaCd;
            if (!_bond.Build(out frames, out size, out uaCd))
            {
                // Drained: the next packet names its speaker again.
                if (!_bond.IsBuffering)
                {
                    _speaker = 0;
                }
                return new DiscreteSignal(_SAMPLING_RATE, new float[0]);
            }
            // Only Fmt3 packets carry the speaker; the others give 0.
            if (uaCd != 0 && uaCd != _speaker)
            {
                _speaker = uaCd;
                SpeakerChanged?.Invoke(this, new SpeakerChangedEventArgs(uaCd.ToString()));
            }
            if (size != frames.Length)
            {
                Array.Resize(ref frames, size);
            }
            return DiscreteSignal.From(_SAMPLING_RATE, _g729.Decode(frames));
        }

        public void Clear()
        {
            _bond.Clear();
            _speaker = 0;
        }

        private IG729 _g729;
        private GalrinorVoicePacketBond _bond = new GalrinorVoicePacketBond();
        private ushort _speaker;
    }
}
