/*
 * Ties one chat user's data source to a push connection. Initialize logs the data source in and
 * opens the socket. Incoming pushes are parsed and applied to the data source, and
 * CheckWebSocketConnectionAsync reopens a dropped socket and resyncs the loaded channels. Post
 * events raised globally are filtered by this user's ID and raised again here. Connecting is
 * serialized by a semaphore, and _subscriber only ever holds a subscriber whose connect call
 * completed.
 */
using Newtonsoft.Json.Linq;
using Plugin.Chat.Models;
using Plugin.Connectivity;
using Plugin.XamarinUtil.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Chat.Internals
{
    /// <summary>
    /// One chat user's session: its data source, and the push channel that feeds it. The events of
    /// GlobalDomainEvents that carry this workspace's ID come out as its own events.
    /// </summary>
    internal class Workspace : IWorkspace
    {
        private string _apiBaseUri;
        private Func<IChatSubscriber> _subscriberFactory;
        private ChatDataSource _datasource;
        /// <summary>
        /// Lets only one ConnectAsync run at a time, so concurrent checks cannot open two sockets.
        /// </summary>
        private SemaphoreSlim _connectLock = new SemaphoreSlim(1, 1);
        private IChatSubscriber _subscriber;

        internal Workspace(string apiBaseUri, string folder, IChatTeamAuth teamAuth, string chatUserId, Func<IChatSubscriber> subscriberFactory, Func<string, IFileDownloader> downloaderFactory, Uri defaultProfileImage)
        {
            this._apiBaseUri = apiBaseUri;
            this._subscriberFactory = subscriberFactory;
            this.Id = chatUserId;
            this.TeamAuth = teamAuth;
            // The token getter is passed as a delegate rather than a token value, so each call
            // fetches the current token.
            this._datasource = new ChatDataSource(apiBaseUri, folder, chatUserId, teamAuth.GetToken, downloaderFactory, defaultProfileImage);

            // Events whose WorkspaceId differs from this Id belong to other workspaces in the
            // process and are ignored.
            GlobalDomainEvents.PostRead += (s, e) => { if (e.WorkspaceId == this.Id) { this.PostRead?.Invoke(this, e.Event); } };
            GlobalDomainEvents.LocalPostCreated += (s, e) => { if (e.WorkspaceId == this.Id) { this.PostCreated?.Invoke(this, e.Event); } };
            GlobalDomainEvents.LocalPostUpdated += (s, e) => { if (e.WorkspaceId == this.Id) { this.PostUpdated?.Invoke(this, e.Event); } };
            GlobalDomainEvents.LocalPostCanceled += (s, e) => { if (e.WorkspaceId == this.Id) { this.PostCanceled?.Invoke(this, e.Event); } };
        }

        public string Id { get; private set; }

        internal IChatTeamAuth TeamAuth { get; private set; }

        public User Me
        {
            get { return this._datasource.GetMe(); }
        }

        public Team Team
        {
            // Read from the data source on every access rather than cached here.
            get { return this._datasource.GetMyTeam(true); }
        }

        public TimeSpan CacheRefreshSpan
        {
            get { return this._datasource.CacheRefreshSpan; }
            set { this._datasource.CacheRefreshSpan = value; }
        }

        public bool Initialized { get; private set; }

        public event EventHandler<PostCreatedEventArgs> PostCreated;

        public event EventHandler<PostReadEventArgs> PostRead;

        public event EventHandler<PostUpdatedEventArgs> PostUpdated;

        public event EventHandler<PostCanceledEventArgs> PostCanceled;

        public event EventHandler<SubscribeErrorEventArgs> SubscribeError;

        public event EventHandler<CommandRecievedEventArgs> CommandRecieved;

        public void Initialize()
        {
            // Login must come before connecting. Because of the blocking wait, Initialized becomes
            // true only after the connect succeeds, and a failure propagates to the caller.
            this._datasource.Login();
            this.ConnectAsync().GetAwaiter().GetResult();
            this.Initialized = true;
        }

        /// <summary>
        /// Connects again while the network is up; the posts of the loaded channels that were
        /// pushed in the meantime are then fetched.
        /// </summary>
        public async Task CheckWebSocketConnectionAsync()
        {
            // Returns at once when the socket is up, or when connectivity reporting is supported
            // and reports offline; where it is unsupported, a reconnect is attempted anyway.
            if (this._subscriber != null && this._subscriber.IsConnected) { return; }
            if (CrossConnectivity.IsSupported && !CrossConnectivity.Current.IsConnected) { return; }
            await this.ConnectAsync().ConfigureAwait(false);
            // Only channels whose posts were loaded are synced, which fills in posts pushed while
            // disconnected.
            foreach (var channel in this._datasource.Channels.Where(p => p.IsPostsLoaded))
            {
                this._datasource.SyncPosts(channel.Id);
            }
        }

        private async Task ConnectAsync()
        {
            await this._connectLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Checked again under the lock: a caller that waited behind another connect finds
                // it done and returns.
                if (this._subscriber != null && this._subscriber.IsConnected) { return; }
                this._subscriber?.Close();

                // ws(s)://<host>/<base>/ws?userId=<id>
                var builder = new UriBuilder(this._apiBaseUri.TrimEnd('/') + "/ws");
                builder.Scheme = builder.Scheme == "https" ? "wss" : "ws";
                builder.Query = "userId=" + Uri.EscapeDataString(this.Id);

                var subscriber = this._subscriberFactory();
                // Handlers are attached before ConnectAsync is awaited.
                subscriber.Received += this.OnReceived;
                subscriber.Error += (s, e) => this.SubscribeError?.Invoke(this, new SubscribeErrorEventArgs(e.ChannelId, this.Id, e.Error));
                await subscriber.ConnectAsync(builder.Uri, this.TeamAuth.GetToken()).ConfigureAwait(false);
                // Stored only after a successful connect; if ConnectAsync throws, the previous
                // closed subscriber remains and the next check tries again.
                this._subscriber = subscriber;
            }
            finally
            {
                this._connectLock.Release();
            }
        }

        private void OnReceived(object sender, ChatEventArgs e)
        {
            try
            {
                // Data must be a JToken; any other type makes the cast throw, which the catch
                // below logs.
                var data = (JToken)e.Data;
                // Event types not listed fall through and are ignored.
                switch (e.EventType)
                {
                    case "ChannelCreated":
                        var channel = data.ToObject<ChannelCreated>();
                        this._datasource.AddChannel(channel);
                        // When this user is among the new channel's members, the team also records
                        // the join.
                        if (channel.MemberIds != null && channel.MemberIds.Contains(this.Id))
                        {
                            this.Team.JoinToChannel(channel.ChannelId);
                        }
                        break;
                    case "PostCreated":
                        this._datasource.AddPost(data.ToObject<PostCreated>(), null, true);
                        break;
                    case "AdminPostCreated":
                        this._datasource.AddAdminPost(data.ToObject<AdminPostCreated>());
                        break;
                    case "PostCanceled":
                        this._datasource.CancelPost(data.ToObject<PostCanceled>());
                        break;
                    case "PostRead":
                        this._datasource.UpdateReadUserNum(data.ToObject<PostRead>());
                        break;
                    case "Command":
                        // A missing or non-numeric Time makes the cast throw, and the command is
                        // dropped after logging.
                        this.CommandRecieved?.Invoke(this, new CommandRecievedEventArgs((string)data["Id"], (string)data["Command"], (string)data["Text"], (long)data["Time"]));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a bad push never propagates back into
                // the subscriber.
                EventLogger.LogError(Constants.Tag, "Handling the push " + e.EventType + " failed.", ex, false);
            }
        }

        public void StartVoipSessionSubscribe(Guid sessionId)
        {
            // Fire and forget: the method returns before subscribing finishes, and failures are
            // only logged.
            Task.Run(async () =>
            {
                try
                {
                    await this._datasource.SubscribeVoipSessionAsync(sessionId).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    EventLogger.LogError(Constants.Tag, "Subscribing to voice session " + sessionId + " failed.", e, false);
                }
            });
        }
    }
}
