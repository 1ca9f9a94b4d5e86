/*
 * Channel selector; Sum, Average and Interleave sit at the top of the byte range, apart from Left
 * and Right.
 */
namespace Plugin.Galrinor.Audio
{
    /// <summary>
    /// チャンネルの指定
    /// </summary>
    public enum Channels
    {
        Left = 0,
        Right = 1,
        Sum = 253,
        Average = 254,
        Interleave = 255,
    }
}
