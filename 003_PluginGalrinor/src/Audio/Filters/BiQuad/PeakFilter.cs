namespace Plugin.Galrinor.Audio.Filters.BiQuad
{
    /// <summary>
    /// Peaking filter: frequency in Hz, Q, gain in dB.
    /// </summary>
    internal class PeakFilter : BiQuadFilter
    {
        public PeakFilter(double frequency, double q, double gain)
            : base(samplingRate => new NWaves.Filters.BiQuad.PeakFilter(frequency / samplingRate, q, gain))
        {
        }
    }
}
