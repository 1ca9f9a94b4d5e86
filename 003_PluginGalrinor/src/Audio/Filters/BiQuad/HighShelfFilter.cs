namespace Plugin.Galrinor.Audio.Filters.BiQuad
{
    /// <summary>
    /// High-shelf filter: frequency in Hz, Q, gain in dB.
    /// </summary>
    internal class HighShelfFilter : BiQuadFilter
    {
        public HighShelfFilter(double frequency, double q, double gain)
            : base(samplingRate => new NWaves.Filters.BiQuad.HighShelfFilter(frequency / samplingRate, q, gain))
        {
        }
    }
}
