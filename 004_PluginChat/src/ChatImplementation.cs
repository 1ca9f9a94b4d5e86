/*
 * Supplies the platform pieces ChatBase asks for: an uploader and a downloader aimed at the API's
 * files endpoint with the workspace's token, the local chat folder, and the push subscriber. It
 * also declares three JSON request bodies, each a channel ID plus a from/to range.
 */
using System.Linq;
using Newtonsoft.Json;
using Plugin.Chat.Models;
using Plugin.Chat.Net;
using Plugin.Chat.IO;
using Plugin.Connectivity;
using System.Net.NetworkInformation;
using Plugin.Chat.Internals;
using Plugin.Chat.Repositories;
using System.Net.WebSockets;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using MimeMapping;
using Plugin.XamarinUtil.Logging;
using Plugin.XamarinUtil;

namespace Plugin.Chat
{
    /// <summary>
    /// The chat client on the handset: files go up to and come down from the chat API's /files,
    /// pushes come through its WebSocket, and sent files are kept in the app's data folder.
    /// </summary>
    public class ChatImplementation : ChatBase
    {
        public override IFileUploader CreateFileUploader(string channelId, string filePath, string workspaceId)
        {
            // The TeamAuth is looked up once, now, and captured; only GetToken runs later, each
            // time the callback is invoked.
            var teamAuth = ((Workspace)WorkspaceFactory.GetInstance(workspaceId)).TeamAuth;
            // TrimEnd keeps a single slash between base and path: a base ending in "api/" or "api"
            // both give "api/files".
            return new FileUploader(this.ApiBaseUri.TrimEnd('/') + "/files", channelId, filePath, () => teamAuth.GetToken());
        }

        public override IFileDownloader CreateFileDownloader(string workspaceId)
        {
            // Unlike the uploader, the workspace lookup sits inside the callback, so it is
            // repeated on every token request; this URL also ends in a slash.
            return new FileDownloader(this.ApiBaseUri.TrimEnd('/') + "/files/", () => ((Workspace)WorkspaceFactory.GetInstance(workspaceId)).TeamAuth.GetToken());
        }

        public override string GetChatAppDataFolderPath()
        {
            // The returned path always ends in a slash, and CreateDirectory does nothing when the
            // folder already exists, so repeated calls are harmless.
            var path = Path.Combine(FileSystem.AppDataDirectory, "chat") + "/";
            Directory.CreateDirectory(path);
            return path;
        }

        protected override IChatSubscriber CreateChatSubscriber()
        {
            return new ChatSubscriber();
        }
    }

    /// <summary>
    /// JsonProperty fixes the keys as channelId, from and to; the three request types share this
    /// exact shape but stay separate types.
    /// </summary>
    internal class PostSearchByTimeRequest
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("from")]
        public long From { get; set; }

        [JsonProperty("to")]
        public long To { get; set; }
    }

    internal class PostReadCountSearchByTimeRequest
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("from")]
        public long From { get; set; }

        [JsonProperty("to")]
        public long To { get; set; }
    }

    internal class PostSearchCanceledByTimeRequest
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }

        [JsonProperty("from")]
        public long From { get; set; }

        [JsonProperty("to")]
        public long To { get; set; }
    }
}
