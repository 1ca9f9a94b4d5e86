/*
 * Microphone mode: off, always on, or gated by voice activity detection.
 */
namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    internal enum MicOnSettings
    {
        Off,
        On,
        Vad,
    }
}
