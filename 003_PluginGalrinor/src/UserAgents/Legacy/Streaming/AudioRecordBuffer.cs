using System;
using System.Collections.Generic;
using Plugin.Galrinor.Audio.Codecs;
using Plugin.Galrinor.Audio.Signals;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// 録音バッファ: encodes the microphone's audio block by block with G.729 and cuts each block
    /// into two voice packets with the same sequence number, the half-blocks 0 and 1 (Blk bit6).
    /// Half 0 carries the even frames and half 1 the odd ones, as GalrinorVoicePacketBond joins
    /// them. Fmt3: 03 UaCd(2) Seq Blk frames; Fmt2: 02 Seq Blk frames.
    /// </summary>
    internal class AudioRecordBuffer
    {
        private const int _FRAME_BYTES = 10;
        private const int _FRAME_SAMPLES = 80;

        /// <summary>
        /// Raised when voice packets are ready to Take.
        /// </summary>
        public event EventHandler<EventArgs> Added;

        public AudioRecordBuffer(IG729 g729, ushort uaCd, SendVoicePacketFormatVersion voicePacketFormat)
        {
            _g729 = g729;
            _uaCd = uaCd;
            DefaultVoicePacketFormat = voicePacketFormat;
            VoicePacketFormat = voicePacketFormat;
        }

        public SendVoicePacketFormatVersion DefaultVoicePacketFormat { get; private set; }

        public SendVoicePacketFormatVersion VoicePacketFormat { get; set; }

        /// <summary>
        /// G.729 bytes of one audio block. 10 bytes are 10 ms, so this is the block length in ms too.
        /// </summary>
        public int VoicePacketAudioBlockSize { get; set; } = Common.DEFAULT_PACKET_AUDIO_BLOCK_SIZE;

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Takes the samples while running; each whole block becomes a packet pair. Returns how
        /// many samples were taken.
        /// </summary>
        public int Add(DiscreteSignal signal)
        {
            bool added = false;
            lock (_sync)
            {
                if (!IsRunning)
                {
                    return 0;
                }
                _samples.AddRange(signal.ToShorts(16));
                int blockSamples = VoicePacketAudioBlockSize / _FRAME_BYTES * _FRAME_SAMPLES;
                while (blockSamples > 0 && _samples.Count >= blockSamples)
                {
                    AddBlock(_samples.GetRange(0, blockSamples).ToArray());
                    _samples.RemoveRange(0, blockSamples);
                    added = true;
                }
            }
            if (added)
            {
                Added?.Invoke(this, EventArgs.Empty);
            }
            return signal.Length;
        }

        /// <summary>
        /// The oldest voice packet, or an empty array when there is none.
        /// </summary>
        public byte[] Take()
        {
            lock (_sync)
            {
                return _packets.Count > 0 ? _packets.Dequeue() : new byte[0];
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _samples.Clear();
                _packets.Clear();
            }
        }

        public void Restart()
        {
            lock (_sync)
            {
                IsRunning = true;
            }
        }

        /// <summary>
        /// Stops taking samples. The rest of the last block goes out as a shorter block, which the
        /// receiver takes for the end of the utterance.
        /// </summary>
        public void Stop()
        {
            bool added = false;
            lock (_sync)
            {
                if (IsRunning && _samples.Count > 0)
                {
                    AddBlock(_samples.ToArray());
                    _samples.Clear();
                    added = true;
                }
                IsRunning = false;
            }
            if (added)
            {
                Added?.Invoke(this, EventArgs.Empty);
            }
        }

        private void AddBlock(short[] samples)
        {
            byte[] frames = _g729.Encode(samples);
            int frameCount = frames.Length / _FRAME_BYTES;
            // Both halves go out even when half 1 has no frame: the receiver joins packets in pairs.
            for (int half = 0; half < 2; half++)
            {
                List<byte> packet = new List<byte>();
                if (VoicePacketFormat == SendVoicePacketFormatVersion.Fmt3)
                {
                    packet.Add(0x03);
                    packet.Add((byte)(_uaCd >> 8));
                    packet.Add((byte)_uaCd);
                }
                else
                {
                    packet.Add(0x02);
                }
                packet.Add(_seq);
                packet.Add((byte)(half << 6));
                for (int i = half; i < frameCount; i += 2)
                {
                    packet.AddRange(new ArraySegment<byte>(frames, i * _FRAME_BYTES, _FRAME_BYTES));
                }
                _packets.Enqueue(packet.ToArray());
            }
            _seq++;
        }

        private IG729 _g729;
        private ushort _uaCd;
        private byte _seq;
        private List<short> _samples = new List<short>();
        private Queue<byte[]> _packets = new Queue<byte[]>();
        private object _sync = new object();
    }
}
