using System;

namespace Plugin.Galrinor.Audio.Signals
{
    /// <summary>
    /// NWaves' DiscreteSignal with the PCM conversions the audio path needs. Samples are floats in
    /// [-1, 1]; PCM maps through the largest positive value of its depth (32767 for 16 bits), as
    /// AudioRecordHelper.Read scales it.
    /// </summary>
    internal class DiscreteSignal : NWaves.Signals.DiscreteSignal
    {
        public DiscreteSignal(int samplingRate, float[] samples) : base(samplingRate, samples)
        {
        }

        /// <summary>
        /// 16-bit PCM samples as a signal.
        /// </summary>
        public static DiscreteSignal From(int samplingRate, short[] samples)
        {
            float[] tmp = new float[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                tmp[i] = (float)samples[i] / short.MaxValue;
            }
            return new DiscreteSignal(samplingRate, tmp);
        }

        /// <summary>
        /// A copy with its own samples.
        /// </summary>
        public new DiscreteSignal Copy()
        {
            return new DiscreteSignal(SamplingRate, (float[])Samples.Clone());
        }

        /// <summary>
        /// Multiplies every sample in place.
        /// </summary>
        public void Amplify(float coeff)
        {
            NWaves.Signals.DiscreteSignalExtensions.Amplify(this, coeff);
        }

        /// <summary>
        /// PCM samples at the given depth (8 or 16 bits), clipped to its range.
        /// </summary>
        public short[] ToShorts(int bitsPerSample)
        {
            float max = (1 << (bitsPerSample - 1)) - 1;
            short[] result = new short[Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (short)Math.Clamp(Math.Round(Samples[i] * max), -max - 1, max);
            }
            return result;
        }

        /// <summary>
        /// Little-endian PCM bytes: 8 bits unsigned, 16 bits signed, 32 bits float (PcmFloat).
        /// </summary>
        public byte[] ToBytes(int bitsPerSample)
        {
            switch (bitsPerSample)
            {
                case 8:
                    {
                        short[] shorts = ToShorts(8);
                        byte[] result = new byte[shorts.Length];
                        for (int i = 0; i < shorts.Length; i++)
                        {
                            result[i] = (byte)(shorts[i] + 128);
                        }
                        return result;
                    }
                case 32:
                    {
                        byte[] result = new byte[Length * 4];
                        Buffer.BlockCopy(Samples, 0, result, 0, result.Length);
                        return result;
                    }
                default:
                    {
                        short[] shorts = ToShorts(16);
                        byte[] result = new byte[shorts.Length * 2];
                        Buffer.BlockCopy(shorts, 0, result, 0, result.Length);
                        return result;
                    }
            }
        }
    }
}
