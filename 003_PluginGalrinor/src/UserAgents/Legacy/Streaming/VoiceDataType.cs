/*
 * Voice data kind: empty (zero), normal audio (one), or end (two).
 */
namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// 音声データの種別
    /// </summary>
    internal enum VoiceDataType
    {
        EMPTY = 0,
        NORMAL = 1,
        END = 2,
    }
}
