using Plugin.XamarinUtil.Logging;

namespace Plugin.Galrinor.UserAgents.Legacy
{
    /// <summary>
    /// Performance-monitor log of the voice path: log lines only.
    /// </summary>
    internal static class PMonLog
    {
        private const string _TAG = "PMon";

        public static void Start()
        {
            EventLogger.LogTrace(_TAG, "Start");
        }

        public static void Stop()
        {
            EventLogger.LogTrace(_TAG, "Stop");
        }

        public static void ReceiveVoice(byte[] data)
        {
            EventLogger.LogTrace(_TAG, $"ReceiveVoice {data.Length} bytes");
        }

        public static void SendVoice(byte[] data)
        {
            EventLogger.LogTrace(_TAG, $"SendVoice {data.Length} bytes");
        }

        public static void PlayBufferEmpty()
        {
            EventLogger.LogTrace(_TAG, "PlayBufferEmpty");
        }

        public static void ReceiveVoiceBufferInitialized()
        {
            EventLogger.LogTrace(_TAG, "ReceiveVoiceBufferInitialized");
        }
    }
}
