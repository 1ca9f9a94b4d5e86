/*
 * Holds one noise-sample file name; PlaySetting refers to it for noise reduction.
 */
namespace Plugin.Galrinor.Audio
{
	public class NoiseReductionSetting
	{
		public string NoiseSampleFilename { get; set; }
	}
}
