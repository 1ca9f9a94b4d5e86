/*
 * Codec contract: Encode turns 16-bit samples into bytes, and Decode turns bytes back into
 * samples.
 */
namespace Plugin.Galrinor.Audio.Codecs
{
    internal interface IG729
    {
        byte[] Encode(short[] src);
        short[] Decode(byte[] src);

    }
}
