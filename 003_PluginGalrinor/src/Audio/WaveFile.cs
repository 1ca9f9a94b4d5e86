using Plugin.Galrinor.Audio.Signals;

namespace Plugin.Galrinor.Audio
{
    /// <summary>
    /// NWaves' WaveFile, handing out its channels as the project's DiscreteSignal.
    /// </summary>
    internal class WaveFile : NWaves.Audio.WaveFile
    {
        public WaveFile(System.IO.Stream waveStream, bool normalized) : base(waveStream, normalized)
        {
        }

        public DiscreteSignal this[Channels channel]
        {
            get
            {
                var signal = base[(NWaves.Audio.Channels)channel];
                return new DiscreteSignal(signal.SamplingRate, signal.Samples);
            }
        }
    }
}
