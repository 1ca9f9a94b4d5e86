using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Plugin.Chat;
using Plugin.Chat.Models;
using Plugin.Galrinor.Models;
using Channel = Plugin.Chat.Models.Channel;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Resx;

namespace Galrinor.Shared
{
    /// <summary>
    /// The talk's speech in chat (phone layout): a talk's session is tied to the chat channel of
    /// its group, or of the other party, when it starts; its recording and the texts that the
    /// chat API's speech-to-text pushes for it are posted there.
    /// </summary>
    public static class SpeechManager
    {
        private static readonly Dictionary<string, Channel> _channels = new Dictionary<string, Channel>();
        private static readonly Dictionary<string, int> _lastSeqs = new Dictionary<string, int>();

        public static void PostSpeechStart(Peer peer, string fromNo, string sessionId)
        {
            Channel channel;
            if (peer.Mode == TsuuwaModes.Group)
            {
                channel = ChatUtils.GetGroupChatChannel(peer.No);
            }
            else
            {
                // A talk with one party: the direct channel with whoever is not this device.
                var other = peer.No == Global.UserAgent.MyCd.ToString() ? fromNo : peer.No;
                channel = ChatUtils.GetGalrinorNosChatChannelList(new[] { other }).FirstOrDefault();
            }

            if (channel != null)
            {
                lock (_channels)
                {
                    _channels[sessionId] = channel;
                }
            }
        }

        public static void PostRecordingFile(string file, string sessionId)
        {
            var channel = ChannelOf(sessionId);
            var workspace = Global.ChatWorkspace;
            if (channel == null || workspace == null || string.IsNullOrEmpty(file) || !System.IO.File.Exists(file))
            {
                return;
            }

            var uploader = CrossChat.Current.CreateFileUploader(channel.Id, file, workspace.Id);
            var message = Path.GetFileNameWithoutExtension(file) + AppResources.Recording_PostName_Suffix;
            channel.PostAsync(workspace.Me.Id, message, uploader, null).ContinueWith(t =>
                EventLogger.LogError("iMESH", "SpeechManager.PostRecordingFile Failed.", t.Exception), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Posts one text of the talk as "speaker: text"; a text whose sequence number is not
        /// past the last one posted for the session is a repeat and is dropped.
        /// </summary>
        public static async Task PostSpeechTextAsync(string speakerId, string text, int seq, string sessionId)
        {
            var channel = ChannelOf(sessionId);
            var workspace = Global.ChatWorkspace;
            if (channel == null || workspace == null)
            {
                return;
            }

            lock (_lastSeqs)
            {
                if (_lastSeqs.TryGetValue(sessionId, out var last) && seq <= last)
                {
                    return;
                }
                _lastSeqs[sessionId] = seq;
            }

            await channel.PostAsync(workspace.Me.Id, GetSpeakerName(speakerId) + ": " + text, null, null);
        }

        /// <summary>
        /// The display name of the user agent whose code is given, or the code itself when no
        /// agent has it.
        /// </summary>
        public static string GetSpeakerName(string speakerId)
        {
            var userAgent = Global.UserAgent;
            if (userAgent == null || string.IsNullOrEmpty(speakerId))
            {
                return speakerId;
            }
            if (userAgent.MyCd.ToString() == speakerId)
            {
                return userAgent.MyName;
            }

            var agent = userAgent.OtherAgents().FirstOrDefault(p => p.Cd.ToString() == speakerId);
            return agent != null ? ViewUtils.GetUserDisplayName(agent, false) : speakerId;
        }

        private static Channel ChannelOf(string sessionId)
        {
            lock (_channels)
            {
                return !string.IsNullOrEmpty(sessionId) && _channels.TryGetValue(sessionId, out var channel) ? channel : null;
            }
        }
    }

    /// <summary>
    /// One text of a talk, as the chat API's "speech" command carries it (JSON).
    /// </summary>
    public class SpeechToText
    {
        public SpeechToText(string text)
        {
            var json = JObject.Parse(text);
            SessionId = (string)json.GetValue("SessionId", StringComparison.OrdinalIgnoreCase);
            SpeakerId = (string)json.GetValue("SpeakerId", StringComparison.OrdinalIgnoreCase);
            Text = (string)json.GetValue("Text", StringComparison.OrdinalIgnoreCase);
            Seq = (int?)json.GetValue("Seq", StringComparison.OrdinalIgnoreCase) ?? 0;
        }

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
