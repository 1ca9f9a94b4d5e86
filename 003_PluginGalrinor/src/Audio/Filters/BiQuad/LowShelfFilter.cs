namespace Plugin.Galrinor.Audio.Filters.BiQuad
{
    /// <summary>
    /// Low-shelf filter: frequency in Hz, Q, gain in dB.
    /// </summary>
    internal class LowShelfFilter : BiQuadFilter
    {
        public LowShelfFilter(double frequency, double q, double gain)
            : base(samplingRate => new NWaves.Filters.BiQuad.LowShelfFilter(frequency / samplingRate, q, gain))
        {
        }
    }
}
