using System;
using Plugin.Galrinor.Audio.Filters.Base;
using Plugin.Galrinor.Audio.Signals;

namespace Plugin.Galrinor.Audio.Filters.BiQuad
{
    /// <summary>
    /// A BiQuad filter of NWaves set up in Hz: the frequency is divided by the sampling rate of the
    /// signal filtered. The filter state runs on from one signal to the next, as in a stream.
    /// </summary>
    internal abstract class BiQuadFilter : IFilter
    {
        private readonly Func<double, NWaves.Filters.BiQuad.BiQuadFilter> _create;
        private NWaves.Filters.BiQuad.BiQuadFilter _filter;
        private int _samplingRate;

        protected BiQuadFilter(Func<double, NWaves.Filters.BiQuad.BiQuadFilter> create)
        {
            _create = create;
        }

        public DiscreteSignal ApplyTo(DiscreteSignal signal, FilteringMethod method = FilteringMethod.Auto)
        {
            if (_filter == null || _samplingRate != signal.SamplingRate)
            {
                _samplingRate = signal.SamplingRate;
                _filter = _create(_samplingRate);
            }
            var filtered = _filter.ApplyTo(signal, (NWaves.Filters.Base.FilteringMethod)method);
            return new DiscreteSignal(filtered.SamplingRate, filtered.Samples);
        }
    }
}
