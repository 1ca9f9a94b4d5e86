namespace Plugin.Galrinor.Audio.Codecs
{
    /// <summary>
    /// G.729 through the codec library: 10 bytes for each 80 samples (10 ms at 8 kHz). The library
    /// keeps separate encoder and decoder states, so one instance serves both directions.
    /// </summary>
    internal class G729c : IG729
    {
        private readonly NativeLibs.G729Codec _codec = new NativeLibs.G729Codec();

        public byte[] Encode(short[] src)
        {
            return _codec.Encode(src);
        }

        public short[] Decode(byte[] src)
        {
            return _codec.Decode(src);
        }
    }
}
