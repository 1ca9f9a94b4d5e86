using System.Collections.Generic;

namespace Plugin.Galrinor.Audio
{
	/// <summary>
	/// The platform equalizer's band levels for each equalizer type (volume level).
	/// </summary>
	public class PlatformEqualizerSetting
	{
		Dictionary<int, PlatformEqualizerBands> _bands = new Dictionary<int, PlatformEqualizerBands>();

		public void Add(int type, PlatformEqualizerBands bands)
		{
			_bands[type] = bands;
		}

		/// <summary>
		/// null when no bands were added for the level.
		/// </summary>
		public PlatformEqualizerBands GetBands(int level)
		{
			return _bands.TryGetValue(level, out var bands) ? bands : null;
		}
	}

	/// <summary>
	/// Gains by band index, in the platform equalizer's units (millibels).
	/// </summary>
	public class PlatformEqualizerBands
	{
		public class Band
		{
			public short Index { get; set; }
			public short Gain { get; set; }
		}

		public List<Band> Bands { get; } = new List<Band>();

		public void Add(short index, short gain)
		{
			Bands.Add(new Band() { Index = index, Gain = gain });
		}
	}
}
