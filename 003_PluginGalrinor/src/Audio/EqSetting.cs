/*
 * Holds frequency, Q and gain for one EQ band, such as PlaySetting's shelves.
 */
namespace Plugin.Galrinor.Audio
{
	public class EqSetting
	{
		public float Frequency { get; set; }
		public float Q { get; set; }
		public float Gain { get; set; }
	}
}
