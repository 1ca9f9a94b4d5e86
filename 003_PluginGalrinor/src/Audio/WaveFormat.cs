/*
 * Fields of a wave format header: format tag, channel count, rates, block align and bit depth.
 */
namespace Plugin.Galrinor.Audio
{
    internal struct WaveFormat
    {
        public short AudioFormat;
        public short ChannelCount;
        public int SamplingRate;
        public int ByteRate;
        public short Align;
        public short BitsPerSample;
    }
}
