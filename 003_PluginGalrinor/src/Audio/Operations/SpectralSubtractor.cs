using Plugin.Galrinor.Audio.Filters.Base;
using Plugin.Galrinor.Audio.Signals;

namespace Plugin.Galrinor.Audio.Operations
{
    /// <summary>
    /// NWaves' spectral subtractor over the project's signals: removes the spectrum of a noise
    /// sample. It works as a stream, so its overlap-add state runs on from one signal to the next
    /// until Reset.
    /// </summary>
    internal class SpectralSubtractor : IFilter
    {
        private readonly NWaves.Operations.SpectralSubtractor _subtractor;

        public SpectralSubtractor(DiscreteSignal noise, int fftSize, int hopSize)
        {
            _subtractor = new NWaves.Operations.SpectralSubtractor(noise, fftSize, hopSize);
        }

        public DiscreteSignal ApplyTo(DiscreteSignal signal, FilteringMethod method = FilteringMethod.Auto)
        {
            var filtered = _subtractor.ApplyTo(signal, (NWaves.Filters.Base.FilteringMethod)method);
            return new DiscreteSignal(filtered.SamplingRate, filtered.Samples);
        }

        public void Reset()
        {
            _subtractor.Reset();
        }
    }
}
