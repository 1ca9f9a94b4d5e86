using Plugin.Galrinor.Models;

namespace Galrinor.Shared
{
    // PENDING (issue 11): the declarations the callers compile against; their work is still to be written.
    public static class SpeechManager
    {
        public static void PostSpeechStart(Peer peer, string fromNo, string sessionId) => throw new NotImplementedException();

        public static void PostRecordingFile(string file, string sessionId) => throw new NotImplementedException();

        public static Task PostSpeechTextAsync(string speakerId, string text, int seq, string sessionId) => throw new NotImplementedException();

        public static string GetSpeakerName(string speakerId) => throw new NotImplementedException();
    }

    public class SpeechToText
    {
        public SpeechToText(string text) => throw new NotImplementedException();

        public string SessionId { get; }

        public string SpeakerId { get; }

        public string Text { get; }

        public int Seq { get; }
    }

    public class SpeechToTextReceivedEventArgs : EventArgs
    {
        public SpeechToTextReceivedEventArgs(SpeechToText speechToText)
        {
            SpeechToText = speechToText;
        }

        public SpeechToText SpeechToText { get; }
    }
}
