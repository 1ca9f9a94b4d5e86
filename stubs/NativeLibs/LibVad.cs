// Stand-in for the native libVad.so (not to be had on net10): a plain energy detector with the
// entry points Plugin.Galrinor's Vad calls. Its state is process-wide, as the native library's is.
namespace NativeLibs
{
	public static class LibVad
	{
		// The level in dB below full scale that a frame must pass to count as speech, per mode: the
		// higher the mode, the more aggressively quiet frames are taken for silence.
		static readonly double[] thresholds = { -55, -50, -45, -40 };
		static int mode;
		static int sampleRate = 8000;
		static bool initialized;

		public static void vad_init() { initialized = true; vad_reset(); }

		public static void vad_deinit() { initialized = false; }

		/// <summary>Back to the defaults: mode 0 at 8000 Hz.</summary>
		public static void vad_reset() { mode = 0; sampleRate = 8000; }

		/// <summary>0 to 3; anything else is refused with -1.</summary>
		public static int vad_set_mode(int newMode)
		{
			if (!initialized || newMode < 0 || newMode >= thresholds.Length)
				return -1;
			mode = newMode;
			return 0;
		}

		public static int vad_set_sample_rate(int rate)
		{
			if (!initialized || rate <= 0)
				return -1;
			sampleRate = rate;
			return 0;
		}

		/// <summary>1 for speech, 0 for silence, -1 for no frame.</summary>
		public static int vad_process(short[] input, int size)
		{
			if (!initialized || input == null || size <= 0 || size > input.Length)
				return -1;
			double sum = 0;
			for (int i = 0; i < size; i++)
				sum += (double)input[i] * input[i];
			double rms = Math.Sqrt(sum / size);
			double db = rms > 0 ? 20 * Math.Log10(rms / 32768.0) : double.NegativeInfinity;
			return db > thresholds[mode] ? 1 : 0;
		}
	}
}
