/*
 * Holds one workspace's chat data: it reads and writes through the chat HTTP API and caches the
 * results. Team, users and channels are kept in memory; users and channels load on first use and
 * again when older than CacheRefreshSpan. Posts are kept in the ChatRepository database. Every new
 * post passes through AddPost, whether it comes from a sync, one's own send or an admin push.
 * AddPost stores the row, turns it into a Post with ToPost, attaches it to its Channel and may
 * raise a global event. The in-memory state is guarded by _lock, which is also given out as
 * SyncRoot; the create and edit API calls run outside it.
 */
using Plugin.Chat.Cache;
using Plugin.Chat.Models;
using Plugin.Chat.Net;
using Plugin.Chat.Repositories;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Plugin.Chat
{
    /// <summary>
    /// One workspace's data: the chat API for its user, and the local cache (channel info, and the
    /// posts of the last APP_PRESERVE_POST_MAX_HOURS) in the workspace's SQLite file.
    /// </summary>
    internal class ChatDataSource
    {
        /// <summary>
        /// Guards _team, _users, _channels and _localFiles and the post-row updates. Monitor locks
        /// are re-entrant, so nested calls such as Channels into ReloadChannels into AddChannel do
        /// not deadlock.
        /// </summary>
        private object _lock = new object();
        private ChatApiClient _api;
        private ChatRepository _repository;
        /// <summary>
        /// Called at most once in normal use, with WorkspaceId, the first time a post with a file
        /// is turned into a Post.
        /// </summary>
        private Func<string, IFileDownloader> _downloaderFactory;
        private IFileDownloader _downloader;
        private Uri _defaultProfileImage;
        private string _fileFolder;
        /// <summary>
        /// Maps a file id to a local path; entries are only ever added here.
        /// </summary>
        private Dictionary<string, string> _localFiles = new Dictionary<string, string>();
        private Team _team;
        private List<User> _users;
        private DateTime _usersLoadedTime;
        /// <summary>
        /// Keyed by channel id; null until the first channel load.
        /// </summary>
        private Dictionary<string, Channel> _channels;
        private DateTime _channelsLoadedTime;

        internal ChatDataSource(string apiBaseUri, string folder, string chatUserId, Func<string> authToken, Func<string, IFileDownloader> downloaderFactory, Uri defaultProfileImage)
        {
            // The workspace is identified by the chat user id, so both properties hold the same
            // value.
            this.WorkspaceId = chatUserId;
            this.ChatUserId = chatUserId;
            this._api = new ChatApiClient(apiBaseUri, authToken);
            this._downloaderFactory = downloaderFactory;
            this._defaultProfileImage = defaultProfileImage;
            // CreateDirectory does nothing when the folder already exists, so building this object
            // again for the same folder is harmless.
            this._fileFolder = Path.Combine(folder, "files");
            Directory.CreateDirectory(this._fileFolder);
            this._repository = new ChatRepository(Path.Combine(folder, "chat.db"));
        }

        public string WorkspaceId { get; private set; }

        public string ChatUserId { get; private set; }

        /// <summary>
        /// With the default of 3 hours, a user list loaded 3 h 1 min ago is reloaded on the next
        /// cached read.
        /// </summary>
        public TimeSpan CacheRefreshSpan { get; set; } = TimeSpan.FromHours(3);

        internal object SyncRoot
        {
            get { return this._lock; }
        }

        private IFileDownloader Downloader
        {
            // The factory result is reused for every later file.
            get { return this._downloader ?? (this._downloader = this._downloaderFactory(this.WorkspaceId)); }
        }

        private static long PreserveFromTicks
        {
            // UTC tick count of the oldest time still kept; posts before it are deleted by
            // SyncPosts and left out of LoadPosts.
            get { return DateTimeOffset.UtcNow.UtcTicks - TimeSpan.FromHours(Constants.APP_PRESERVE_POST_MAX_HOURS).Ticks; }
        }

        /// <summary>
        /// Loads the team and the users; throws when the chat service does not know this user.
        /// </summary>
        internal void Login()
        {
            // The team is fetched only if it is not cached yet, while the user list is always
            // fetched fresh, so login checks the current user set.
            this.GetMyTeam(true);
            if (!this.GetUsers(false).Any(p => p.Id == this.ChatUserId))
            {
                throw new InvalidOperationException("The chat service has no user " + this.ChatUserId + ".");
            }
        }

        internal User GetMe()
        {
            // Returns null when the user is missing from the list.
            return this.GetUsers(true).FirstOrDefault(p => p.Id == this.ChatUserId);
        }

        public Team GetMyTeam(bool useCache)
        {
            lock (this._lock)
            {
                // A failed fetch throws before _team changes, so the previous team stays cached.
                if (this._team == null || !useCache)
                {
                    var team = this._api.Send<NamedItem>(HttpMethod.Get, "team");
                    this._team = new Team(this, team.Id, team.Name);
                }
                return this._team;
            }
        }

        /// <summary>
        /// The team's users. A list older than CacheRefreshSpan is loaded again; if that fails, the
        /// old one is kept.
        /// </summary>
        public IEnumerable<User> GetUsers(bool useCache)
        {
            lock (this._lock)
            {
                if (this._users == null || !useCache)
                {
                    // On the first or a forced load, an API failure propagates, because there is
                    // no old list to fall back on.
                    this.ReloadUsers();
                }
                else if (DateTime.Now - this._usersLoadedTime > this.CacheRefreshSpan)
                {
                    try { this.ReloadUsers(); }
                    catch (Exception e) { EventLogger.LogWarn(Constants.Tag, "Reloading the chat users failed. " + e.Message); }
                }
                return this._users;
            }
        }

        private void ReloadUsers()
        {
            var users = this._api.Send<List<NamedItem>>(HttpMethod.Get, "users");
            // The display-name converter is applied when each User is built, so a change to it
            // shows only after the next reload.
            this._users = users.Select(p => new User(p.Id, p.Name, GlobalSettings.UserDiaplayNameConverter, this._defaultProfileImage)).ToList();
            this._usersLoadedTime = DateTime.Now;
        }

        private IUser GetUser(string userId)
        {
            // An unknown id, such as a user no longer in the team, becomes a placeholder whose
            // name is the id, so posts can still be shown.
            return this.GetUsers(true).FirstOrDefault(p => p.Id == userId)
                ?? new User(userId, userId, GlobalSettings.UserDiaplayNameConverter, this._defaultProfileImage);
        }

        public void EditUsername(string userId, string userName)
        {
            // The network call runs outside the lock, so other readers are not blocked while it is
            // slow.
            var edited = this._api.Send<NamedItem>(HttpMethod.Put, "users/" + Uri.EscapeDataString(userId), new { name = userName });
            lock (this._lock)
            {
                var user = new User(edited.Id, edited.Name, GlobalSettings.UserDiaplayNameConverter, this._defaultProfileImage);
                // Replaces any entry with the same id, or appends one. If no list was loaded yet,
                // _usersLoadedTime is still DateTime.MinValue, so the next cached GetUsers reloads
                // the full list.
                this._users = (this._users ?? new List<User>()).Where(p => p.Id != edited.Id).Append(user).ToList();
            }
        }

        /// <summary>
        /// The channels this user can see: every public channel, and the direct and own channels
        /// the user is a member of. A list older than CacheRefreshSpan is loaded again.
        /// </summary>
        public IEnumerable<Channel> Channels
        {
            get
            {
                lock (this._lock)
                {
                    if (this._channels == null)
                    {
                        // The first load has no fallback; a failure throws to the caller.
                        this.ReloadChannels();
                    }
                    else if (DateTime.Now - this._channelsLoadedTime > this.CacheRefreshSpan)
                    {
                        try { this.ReloadChannels(); }
                        catch (Exception e) { EventLogger.LogWarn(Constants.Tag, "Reloading the chat channels failed. " + e.Message); }
                    }
                    // A snapshot array is returned, so callers can enumerate it while the
                    // dictionary changes.
                    return this._channels.Values.ToArray();
                }
            }
        }

        /// <summary>
        /// Known channels keep their instance and take the new values.
        /// </summary>
        private void ReloadChannels()
        {
            // Channels the server no longer returns are never removed from the dictionary here;
            // they stay until this object is gone.
            var channels = this._api.Send<List<ChannelCreated>>(HttpMethod.Get, "channels?userId=" + Uri.EscapeDataString(this.ChatUserId));
            // The dictionary is set before the loop, so the AddChannel calls inside do not start
            // another reload.
            if (this._channels == null) { this._channels = new Dictionary<string, Channel>(); }
            foreach (var info in channels)
            {
                this.AddChannel(info);
            }
            this._channelsLoadedTime = DateTime.Now;
        }

        internal Channel AddChannel(ChannelCreated info)
        {
            lock (this._lock)
            {
                // Makes sure the full list exists before adding one channel, so a first create
                // does not leave a dictionary holding only that channel.
                if (this._channels == null) { this.ReloadChannels(); }
                Channel channel;
                if (this._channels.TryGetValue(info.ChannelId, out channel))
                {
                    // Updating in place keeps references that callers hold valid.
                    channel.Update(info);
                }
                else
                {
                    channel = new Channel(this, info);
                    this._channels[info.ChannelId] = channel;
                }
                return channel;
            }
        }

        /// <summary>
        /// A channel not known yet (made while this workspace was not listening) loads the list again.
        /// </summary>
        private Channel FindChannel(string channelId)
        {
            var channel = this.Channels.FirstOrDefault(p => p.Id == channelId);
            if (channel == null)
            {
                // Runs inside AddPost's lock, so a post for an unknown channel makes a network
                // call while the lock is held; null is returned if the channel is still missing.
                this.ReloadChannels();
                channel = this.Channels.FirstOrDefault(p => p.Id == channelId);
            }
            return channel;
        }

        public Channel GetOrCreateSelfChannel(string id)
        {
            lock (this._lock)
            {
                var channel = this.Channels.FirstOrDefault(p => p.Id == id);
                if (channel == null)
                {
                    // The channel is made only locally, not on the server. Its member is the id
                    // without its first two characters, so "xxabc" gives member "abc". An id
                    // shorter than two characters throws ArgumentOutOfRangeException.
                    channel = this.AddChannel(new ChannelCreated() { ChannelId = id, ChannelType = ChannelType.U, Name = id, MemberIds = new[] { id.Substring(2) } });
                }
                return channel;
            }
        }

        public IEnumerable<Channel> GetJoinedChannels(string userId)
        {
            // Goes through Channels, so it can trigger the time-based reload.
            return this.Channels.Where(p => p.DirectMemberIds.Contains(userId));
        }

        /// <summary>
        /// A public channel of the same name that already exists is returned as it is.
        /// </summary>
        public Channel CreatePublicChannel(string name, string searchKey)
        {
            var info = this._api.Send<ChannelCreated>(HttpMethod.Post, "channels", new ChannelCreated() { ChannelType = ChannelType.P, Name = name, SearchKey = searchKey });
            return this.AddChannel(info);
        }

        public Channel CreateDirectChannel(string myUserId, string peerUserId)
        {
            var info = this._api.Send<ChannelCreated>(HttpMethod.Post, "channels", new ChannelCreated() { ChannelType = ChannelType.D, MemberIds = new[] { myUserId, peerUserId } });
            // The server's answer decides the channel id; AddChannel then adds it or merges it
            // into the channel already known.
            return this.AddChannel(info);
        }

        public void AddUserToChannel(string channelId, string userId)
        {
            var info = this._api.Send<ChannelCreated>(HttpMethod.Post, "channels/" + Uri.EscapeDataString(channelId) + "/members", new { userId = userId });
            this.AddChannel(info);
        }

        public void RemoveUserToChannel(string channelId, string userId)
        {
            var info = this._api.Send<ChannelCreated>(HttpMethod.Delete, "channels/" + Uri.EscapeDataString(channelId) + "/members/" + Uri.EscapeDataString(userId));
            // The reply carries the new member list; the channel stays in the dictionary even for
            // the removed user.
            this.AddChannel(info);
        }

        public ChannelInfoTable GetChannelInfo(string channelId)
        {
            return this._repository.GetChannelInfo(channelId);
        }

        public void SaveChannelInfo(ChannelInfoTable info)
        {
            this._repository.SaveChannelInfo(info);
        }

        /// <summary>
        /// 未読の投稿があるチャンネルの印を、端末に残っている投稿から更新します。
        /// </summary>
        public void RefreshMarkChannels()
        {
            foreach (var channel in this.Channels)
            {
                // Reads from the database only, so posts not synced yet do not set the mark.
                channel.HasNewArrivalPost = this._repository.HasUnreadPost(channel.Id);
            }
        }

        internal bool HasUnreadPost(string channelId)
        {
            return this._repository.HasUnreadPost(channelId);
        }

        /// <summary>
        /// ユーザーとチャンネルの一覧をサーバーから取得し直します。
        /// </summary>
        public void RefreshCaches()
        {
            lock (this._lock)
            {
                // Users load first; if that throws, channels are not reloaded and the exception
                // reaches the caller.
                this.ReloadUsers();
                this.ReloadChannels();
            }
        }

        public Post[] GetPostsFromLocalDataSource(string channelId, int count, long ticks, bool before, bool ascending)
        {
            // Each row becomes a Post through ToPost, which can look up users and so reload the
            // user list.
            return this._repository.GetPosts(channelId, count, ticks, before, ascending).Select(this.ToPost).ToArray();
        }

        /// <summary>
        /// The channel's posts for Channel.Posts: brought up to date from the server when it can be
        /// reached, then read from the cache, oldest first.
        /// </summary>
        internal List<Post> LoadPosts(string channelId)
        {
            try
            {
                this.SyncPosts(channelId);
            }
            catch (Exception e)
            {
                EventLogger.LogWarn(Constants.Tag, "Loading the posts of channel " + channelId + " failed; the cached ones are shown. " + e.Message);
            }
            // Count int.MaxValue, after the start of the kept window, ascending: every kept post,
            // oldest first.
            return this.GetPostsFromLocalDataSource(channelId, int.MaxValue, PreserveFromTicks, false, true).ToList();
        }

        /// <summary>
        /// Brings the cache of one channel up to date: the posts since it was last loaded, the read
        /// counts and the canceled posts of the kept period. Posts older than that are dropped.
        /// </summary>
        internal void SyncPosts(string channelId)
        {
            // One "now" is shared by all three queries and saved as ReloadedTime, so the next sync
            // starts exactly where this one ended.
            var now = DateTimeOffset.UtcNow.UtcTicks;
            var keepFrom = PreserveFromTicks;
            // Old rows are deleted before the new ones are added, so the database never grows past
            // the kept window.
            this._repository.DeletePostsBefore(keepFrom);
            var info = this.GetChannelInfo(channelId);
            var query = "?userId=" + Uri.EscapeDataString(this.ChatUserId);

            // The search starts at the later of the last sync and the window start. A channel
            // synced 2 hours ago fetches only those 2 hours, while an older one fetches the whole
            // window.
            var posts = this._api.Send<List<PostCreated>>(HttpMethod.Post, "posts/search" + query,
                new PostSearchByTimeRequest() { ChannelId = channelId, From = Math.Max(info.ReloadedTime, keepFrom), To = now });
            foreach (var post in posts)
            {
                // raise is false, so synced posts fire no events; posts already stored come back
                // null and are skipped.
                this.AddPost(post, null, false);
            }

            // Read counts cover the whole window, not only new posts, because older posts can gain
            // readers.
            var reads = this._api.Send<List<PostRead>>(HttpMethod.Post, "posts/readcounts" + query,
                new PostReadCountSearchByTimeRequest() { ChannelId = channelId, From = keepFrom, To = now });
            lock (this._lock)
            {
                foreach (var read in reads)
                {
                    var row = this._repository.FindPost(read.PostId);
                    // Rows are written only when the count changed, so posts not stored and
                    // unchanged counts cost no write.
                    if (row == null || row.ReadUserNum == read.ReadUserNum) { continue; }
                    row.ReadUserNum = read.ReadUserNum;
                    this._repository.SavePost(row);
                    // A post already shown in a loaded channel is updated too, through its
                    // property rather than SetReadUserNum.
                    var loaded = this._channels?.Values.FirstOrDefault(p => p.Id == channelId)?.FindPost(read.PostId);
                    if (loaded != null) { loaded.ReadUserNum = read.ReadUserNum; }
                }
            }

            var canceled = this._api.Send<List<PostCanceled>>(HttpMethod.Post, "posts/canceled" + query,
                new PostSearchCanceledByTimeRequest() { ChannelId = channelId, From = keepFrom, To = now });
            foreach (var cancel in canceled)
            {
                // Canceled posts found by sync are removed without raising a cancel event, unlike
                // CancelPost.
                this.RemovePost(cancel.ChannelId, cancel.PostId);
            }

            // Read again after the network calls, so the save changes only ReloadedTime on the
            // latest stored row.
            info = this.GetChannelInfo(channelId);
            // If any call above threw, this is never reached, so the next sync retries the same
            // range.
            info.ReloadedTime = now;
            this.SaveChannelInfo(info);
        }

        /// <summary>
        /// The path an uploaded file was moved to, so that the post made with it needs no download.
        /// </summary>
        internal void SetLocalFile(string fileId, string filePath)
        {
            // Must be set before the post with this file arrives, or AddPost points the row at the
            // download folder instead.
            lock (this._lock) { this._localFiles[fileId] = filePath; }
        }

        /// <summary>
        /// Keeps a post not seen before and adds it to its channel. With raise, workspaces are told
        /// (PostCreated). Returns null for a post already kept.
        /// </summary>
        internal Post AddPost(PostCreated created, AdminUser admin, bool raise)
        {
            Post post;
            lock (this._lock)
            {
                // Returns null for a post already stored. The same post can arrive both from sync
                // and from a live push, and only the first one is stored.
                if (this._repository.FindPost(created.PostId) != null) { return null; }
                var row = new PostTable()
                {
                    Id = created.PostId,
                    ChannelId = created.ChannelId,
                    UserId = created.UserId,
                    UserName = admin?.Name,
                    UserType = admin?.Type,
                    Time = created.Time,
                    Text = created.Text,
                    FileId = created.FileIds?.FirstOrDefault(),
                    Props = created.Props,
                    IsAlreadyRead = created.IsAlreadyRead ?? created.UserId == this.ChatUserId,
                    ReadUserNum = created.ReadUserNum,
                };
                if (row.FileId != null)
                {
                    string localPath;
                    // Uses the uploaded file's path if one was recorded; otherwise the path under
                    // files/ named by the file id, where the download is expected.
                    row.FilePath = this._localFiles.TryGetValue(row.FileId, out localPath) ? localPath : Path.Combine(this._fileFolder, row.FileId);
                }
                this._repository.SavePost(row);
                post = this.ToPost(row);
                // A post whose channel is still unknown is stored but attached to no Channel.
                var channel = this.FindChannel(created.ChannelId);
                if (channel != null)
                {
                    channel.AddPost(post);
                    if (!post.IsAlreadyRead) { channel.HasNewArrivalPost = true; }
                }
            }
            if (raise)
            {
                // The event is raised after the lock is released, so handlers do not run while
                // holding it.
                GlobalDomainEvents.RaiseLocalPostCreated(this, this.WorkspaceId, new PostCreatedEventArgs(post));
            }
            return post;
        }

        internal Post AddAdminPost(AdminPostCreated created)
        {
            var post = new PostCreated()
            {
                ChannelId = created.SelfChannelId,
                PostId = created.PostId,
                UserId = created.User.Id,
                Time = created.Time,
                Text = created.Text,
                FileIds = created.FileIds,
                ReadUserNum = created.ReadUserNum,
                Props = created.Props,
                IsAlreadyRead = created.IsAlreadyRead,
            };
            // Admin posts always raise the event. The AdminUser supplies the stored name and type,
            // which ToPost reads back.
            return this.AddPost(post, created.User, true);
        }

        private bool RemovePost(string channelId, string postId)
        {
            lock (this._lock)
            {
                // Removes the post from a loaded channel if there is one; the result tells whether
                // a stored row was deleted.
                this._channels?.Values.FirstOrDefault(p => p.Id == channelId)?.RemovePost(postId);
                return this._repository.DeletePost(postId);
            }
        }

        /// <summary>
        /// Drops a canceled post and tells the workspaces, if it was kept here.
        /// </summary>
        internal void CancelPost(PostCanceled canceled)
        {
            // No event when nothing was stored, for example when a sync already removed the post.
            if (!this.RemovePost(canceled.ChannelId, canceled.PostId)) { return; }
            // The cancel time is read as UTC ticks, matching how post times are stored.
            var time = new DateTimeOffset(canceled.Time, TimeSpan.Zero);
            GlobalDomainEvents.RaiseLocalPostCanceled(this, this.WorkspaceId, new PostCanceledEventArgs(canceled.ChannelId, canceled.UserId, canceled.PostId, time));
        }

        /// <summary>
        /// A new read count from the server: the post (the loaded one, else the kept one) takes it
        /// and raises its read events.
        /// </summary>
        internal void UpdateReadUserNum(PostRead read)
        {
            Post post;
            lock (this._lock)
            {
                // The loaded Post is preferred, so its own listeners see the change. If there is
                // none, a detached Post is built from the row, and a post never stored is ignored.
                post = this._channels?.Values.FirstOrDefault(p => p.Id == read.ChannelId)?.FindPost(read.PostId);
                if (post == null)
                {
                    var row = this._repository.FindPost(read.PostId);
                    if (row == null) { return; }
                    post = this.ToPost(row);
                }
            }
            // Called outside the lock, so any handlers it runs do not hold _lock.
            post.SetReadUserNum(read.ReadUserNum);
        }

        public void UpdatePost(Post post)
        {
            lock (this._lock)
            {
                var row = this._repository.FindPost(post.Id);
                // Only posts already stored are updated.
                if (row == null) { return; }
                var file = post.Content?.File;
                row.Text = post.Content?.Message;
                row.FileId = file?.FileId;
                // A post whose content has no file clears the file id, path and info together.
                row.FilePath = file?.Uri.LocalPath;
                row.FileInfo = file?.FileInfo;
                row.IsAlreadyRead = post.IsAlreadyRead;
                row.ReadUserNum = post.ReadUserNum;
                this._repository.SavePost(row);
            }
        }

        private Post ToPost(PostTable row)
        {
            Models.File file = null;
            // A file needs a stored path; a file id without a path gives a post with no File.
            if (!string.IsNullOrEmpty(row.FilePath))
            {
                // The extension is taken without its dot, so "a.png" gives "png" and a name
                // without an extension gives an empty string.
                file = Models.File.CreateInstance(new Uri(row.FilePath), Path.GetExtension(row.FilePath).TrimStart('.'), row.FileId, this.Downloader);
                file.FileInfo = row.FileInfo;
            }
            // Type "A" rebuilds the admin from stored columns with the default image. Other posts
            // look the user up, which can reload the user list.
            var user = row.UserType == "A" ? new AdminUser() { Id = row.UserId, Name = row.UserName, ProfileImage = this._defaultProfileImage } : this.GetUser(row.UserId);
            var time = new DateTimeOffset(row.Time, TimeSpan.Zero);
            return new Post(this, row.Id, user, time, new Content(row.Text, file), row.ChannelId, row.Props, row.IsAlreadyRead, row.ReadUserNum);
        }

        public async Task CreatePostAsync(string channelId, string userId, string message, string fileId, string props)
        {
            var request = new PostCreated()
            {
                ChannelId = channelId,
                UserId = userId,
                Text = message,
                FileIds = fileId == null ? null : new List<string>() { fileId },
                Props = props,
            };
            // ConfigureAwait(false) lets AddPost run on a pool thread. If a live push stored the
            // same post first, AddPost returns null and raises nothing.
            var created = await this._api.SendAsync<PostCreated>(HttpMethod.Post, "posts", request).ConfigureAwait(false);
            this.AddPost(created, null, true);
        }

        public async Task PostReadAsync(string myUserId, string channelId, string postId)
        {
            // The server reply is discarded; the local read flag is not changed here.
            await this._api.SendAsync<PostRead>(HttpMethod.Post, "posts/" + Uri.EscapeDataString(postId) + "/read", new { userId = myUserId }).ConfigureAwait(false);
        }

        internal async Task SubscribeVoipSessionAsync(Guid sessionId)
        {
            // The session id is written in the default Guid text form with hyphens.
            await this._api.SendAsync<object>(HttpMethod.Post, "voip/" + sessionId.ToString() + "/subscribers", new { userId = this.ChatUserId }).ConfigureAwait(false);
        }
    }
}
