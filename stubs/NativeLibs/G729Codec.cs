// Stand-in for the G.729 codec library (not to be had here): NOT G.729. It keeps G.729's frame
// sizes, 10 bytes for 80 samples (10 ms at 8 kHz), with a plain adaptive delta modulation of one
// bit per sample. The encoder and the decoder each keep their own state from frame to frame.
namespace NativeLibs
{
	public class G729Codec
	{
		const int FrameSamples = 80;
		const int FrameBytes = 10;

		/// <summary>One side of the delta modulation: the value tracked, its step and the last bits.</summary>
		class State
		{
			int value;
			int step = MinStep;
			int history;
			const int MinStep = 16;
			const int MaxStep = 4096;

			public int Next(int bit)
			{
				history = ((history << 1) | bit) & 7;
				// Three equal bits in a row: the signal runs away, so the step grows; else it decays.
				step = history == 0 || history == 7 ? Math.Min(step * 3 / 2, MaxStep) : Math.Max(step * 7 / 8, MinStep);
				value += bit == 1 ? step : -step;
				value -= value / 64;
				value = Math.Clamp(value, short.MinValue, short.MaxValue);
				return value;
			}

			public int Value => value;
		}

		readonly State encoder = new State();
		readonly State decoder = new State();

		/// <summary>80 samples give one frame of 10 bytes; a last short frame is filled with silence.</summary>
		public byte[] Encode(short[] pcm)
		{
			int frames = (pcm.Length + FrameSamples - 1) / FrameSamples;
			var result = new byte[frames * FrameBytes];
			lock (encoder)
			{
				for (int i = 0; i < frames * FrameSamples; i++)
				{
					int sample = i < pcm.Length ? pcm[i] : 0;
					int bit = sample >= encoder.Value ? 1 : 0;
					encoder.Next(bit);
					result[i / 8] |= (byte)(bit << (7 - i % 8));
				}
			}
			return result;
		}

		/// <summary>Each whole frame of 10 bytes gives 80 samples; bytes past the last whole frame are left.</summary>
		public short[] Decode(byte[] frames)
		{
			var result = new short[frames.Length / FrameBytes * FrameSamples];
			lock (decoder)
			{
				for (int i = 0; i < result.Length; i++)
					result[i] = (short)decoder.Next((frames[i / 8] >> (7 - i % 8)) & 1);
			}
			return result;
		}
	}
}
