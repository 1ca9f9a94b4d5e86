using MimeMapping;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.Chat.Models
{
    /// <summary>
    /// The values Channel.Type takes.
    /// </summary>
    public static class ChannelType
    {
        /// <summary>
        /// 公開チャンネル（グループ）。
        /// </summary>
        public const string P = "P";

        /// <summary>
        /// 二者間チャンネル。
        /// </summary>
        public const string D = "D";

        /// <summary>
        /// ユーザー自身の読み取り専用チャンネル（"U@" + ユーザーID）。管理者が投稿します。
        /// </summary>
        public const string U = "U";
    }

    /// <summary>
    /// チャンネルを表すクラスです。
    /// </summary>
    public class Channel
    {
        /// <summary>
        /// The largest file the chat service takes, in bytes.
        /// </summary>
        internal const long MaxFileSize = 20 * 1024 * 1024;

        private ChatDataSource _datasource;
        private ObservableCollection<Post> _posts;
        private ReadOnlyObservableList<Post> _readOnlyPosts;

        internal Channel(ChatDataSource datasource, ChannelCreated info)
        {
            this._datasource = datasource;
            this.Id = info.ChannelId;
            this.Update(info);
        }

        internal void Update(ChannelCreated info)
        {
            this.Type = info.ChannelType;
            this.Name = info.Name;
            this.SearchKey = info.SearchKey;
            this.DirectMemberIds = info.MemberIds ?? new string[0];
        }

        /// <summary>
        /// チャンネルを一意に特定するためのIDです。
        /// </summary>
        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// One of the <see cref="ChannelType"/> values.
        /// </summary>
        public string Type { get; private set; }

        public string SearchKey { get; private set; }

        /// <summary>
        /// このチャンネルに参加しているユーザーのIDです。
        /// </summary>
        public string[] DirectMemberIds { get; private set; }

        /// <summary>
        /// The name from the app's converter, asked again on each read; the plain name without one.
        /// </summary>
        public string DisplayName
        {
            get
            {
                var converter = GlobalSettings.ChannelDiaplayNameConverter;
                return converter == null ? this.Name : converter.ConvertTo(this.Id, this.Name, this.Type, this.SearchKey, this.DirectMemberIds);
            }
        }

        /// <summary>
        /// 投稿できないチャンネルかどうか。
        /// </summary>
        public bool IsReadonly
        {
            get { return this.Type == ChannelType.U; }
        }

        /// <summary>
        /// 未読の投稿があるかどうか。
        /// </summary>
        public bool HasNewArrivalPost { get; internal set; }

        /// <summary>
        /// このチャンネルの投稿の一覧（古い順）。Loaded on first read, from the server and the local
        /// cache; later posts are added as they arrive.
        /// </summary>
        [JsonIgnore]
        public ReadOnlyObservableList<Post> Posts
        {
            get
            {
                lock (this._datasource.SyncRoot)
                {
                    if (this._posts == null)
                    {
                        this._posts = new ObservableCollection<Post>(this._datasource.LoadPosts(this.Id));
                        this._readOnlyPosts = new ReadOnlyObservableList<Post>(this._posts);
                    }
                    return this._readOnlyPosts;
                }
            }
        }

        internal bool IsPostsLoaded
        {
            get { return this._posts != null; }
        }

        internal Post FindPost(string postId)
        {
            return this._posts?.FirstOrDefault(p => p.Id == postId);
        }

        /// <summary>
        /// Puts the post in time order into the loaded list, once.
        /// </summary>
        internal void AddPost(Post post)
        {
            if (this._posts == null || this.FindPost(post.Id) != null) { return; }
            var index = this._posts.Count;
            while (index > 0 && this._posts[index - 1].Time > post.Time) { index--; }
            this._posts.Insert(index, post);
        }

        internal void RemovePost(string postId)
        {
            var post = this.FindPost(postId);
            if (post != null) { this._posts.Remove(post); }
        }

        internal void MarkRead(string postId)
        {
            var post = this.FindPost(postId);
            if (post != null) { post.IsAlreadyRead = true; }
            this.HasNewArrivalPost = this._datasource.HasUnreadPost(this.Id);
        }

        /// <summary>
        /// メッセージを投稿します。投稿できなかった場合は例外が発生します。
        /// </summary>
        public void Post(string userId, string message)
        {
            Task.Run(() => this.PostAsync(userId, message, null, null)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// メッセージを投稿します。uploader があれば先にファイルを送り、そのファイルを添付します。
        /// </summary>
        /// <param name="gps">The handset's position, "lat,lon", or null.</param>
        /// <param name="plotId">The plot setting ID, or null.</param>
        public async Task PostAsync(string userId, string message, IFileUploader uploader, string gps, int? plotId = null)
        {
            var props = new Props();
            props.Gps = gps;
            props.FilePlotSettingId = plotId?.ToString();
            string fileId = null;
            if (uploader != null)
            {
                if (!uploader.IsCompleted)
                {
                    await uploader.Start().ConfigureAwait(false);
                }
                fileId = uploader.FileId;
                props.ContentType = MimeUtility.GetMimeMapping(uploader.UploadedFilePath);
                props.ExifGps = uploader.GetFileExifGPS();
                props.ExifDT = uploader.GetFileExifDateTimeOriginal();
                this._datasource.SetLocalFile(fileId, uploader.UploadedFilePath);
            }
            var json = JsonConvert.SerializeObject(props, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            await this._datasource.CreatePostAsync(this.Id, userId, message, fileId, json == "{}" ? null : json).ConfigureAwait(false);
        }

        /// <summary>
        /// ファイルサイズが送信できる上限を超えているかどうか。IsUncheckFileSize なら超えていない扱い。
        /// </summary>
        public bool IsFileSizeOver(IFileUploader uploader)
        {
            return !uploader.IsUncheckFileSize && uploader.GetFileSize() > MaxFileSize;
        }
    }
}
