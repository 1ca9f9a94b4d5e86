/* Stand-in for the native libVad.so of the handset (not to be had here): a plain energy detector
 * with the entry points that Plugin.Galrinor's Audio/Vad.cs imports. Its state is process-wide,
 * as the native library's is. Built by NativeLibs.csproj with the machine's C compiler. */
#include <math.h>

/* The level in dB below full scale that a frame must pass to count as speech, per mode: the
 * higher the mode, the more aggressively quiet frames are taken for silence. */
static const double thresholds[] = { -55, -50, -45, -40 };
static int mode;
static int sample_rate = 8000;
static int initialized;

/* Back to the defaults: mode 0 at 8000 Hz. */
void vad_reset(void) { mode = 0; sample_rate = 8000; }

void vad_init(void) { initialized = 1; vad_reset(); }

void vad_deinit(void) { initialized = 0; }

/* 0 to 3; anything else is refused with -1. */
int vad_set_mode(int new_mode)
{
	if (!initialized || new_mode < 0 || new_mode > 3)
		return -1;
	mode = new_mode;
	return 0;
}

int vad_set_sample_rate(int rate)
{
	if (!initialized || rate <= 0)
		return -1;
	sample_rate = rate;
	return 0;
}

/* 1 for speech, 0 for silence, -1 for no frame. */
int vad_process(const short *input, int size)
{
	double sum = 0;
	if (!initialized || input == 0 || size <= 0)
		return -1;
	for (int i = 0; i < size; i++)
		sum += (double)input[i] * input[i];
	double rms = sqrt(sum / size);
	if (rms <= 0)
		return 0;
	return 20 * log10(rms / 32768.0) > thresholds[mode] ? 1 : 0;
}
