/*
 * Writes trace lines for the voice path and timestamped lines for the signalling. Voice events go
 * to EventLogger under the tag "PMon". Signalling events pass through Write, which adds a local
 * timestamp and sends the line to the "pmon" logger.
 */
using System;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Plugin.XamarinUtil.Logging;

namespace Plugin.Galrinor.UserAgents.Legacy
{
    /// <summary>
    /// Performance-monitor log of the voice path and the signalling: log lines only. The
    /// signalling lines go to the "pmon" log of Plugin.XamarinUtil.Logger.
    /// </summary>
    internal static class PMonLog
    {
        /// <summary>
        /// Tag shared by every EventLogger trace call in this class.
        /// </summary>
        private const string _TAG = "PMon";

        public static void Start()
        {
            EventLogger.LogTrace(_TAG, "Start");
        }

        public static void Stop()
        {
            EventLogger.LogTrace(_TAG, "Stop");
        }

        /// <summary>
        /// Only the byte count is logged, never the payload; a null array throws
        /// NullReferenceException when Length is read.
        /// </summary>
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

        /// <summary>
        /// The command is written as at least two uppercase hex digits, so a command of 10 logs as
        /// "SEND 0A".
        /// </summary>
        public static void Send(McMessage msg)
        {
            Write($"SEND {msg.Command:X2}");
        }

        public static void Resv(McMessage msg)
        {
            Write($"RESV {msg.Command:X2}");
        }

        public static void CallFailed(string message)
        {
            Write($"CALLFAILED {message}");
        }

        public static void SendTimeOut(string message, int waitTime)
        {
            Write($"TIMEOUT {message} {waitTime}ms");
        }

        public static void WriteSignalStrength(string message)
        {
            Write($"SIGNAL {message}");
        }

        private static void Write(string line)
        {
            // The local time is written as year/month/day and then
            // hours:minutes:seconds.milliseconds, so lines can be ordered to the millisecond.
            Plugin.XamarinUtil.Logger.Get("pmon").Write($"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} {line}");
        }
    }
}
