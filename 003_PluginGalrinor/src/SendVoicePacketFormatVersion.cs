/*
 * Voice packet format versions; Version2 and Version3 alias Fmt2 and Fmt3.
 */
namespace Plugin.Galrinor
{
    /// <summary>
    /// 送信する音声パケットのフォーマットバージョン
    /// </summary>
    public enum SendVoicePacketFormatVersion
    {
        Fmt2 = 2,
        Fmt3 = 3,
        Version2 = Fmt2,
        Version3 = Fmt3,
    }
}
