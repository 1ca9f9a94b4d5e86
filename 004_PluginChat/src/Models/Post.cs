/*
 * Models one chat post and keeps its changes in step with the data source it was built with: every
 * mutation writes the post back through UpdatePost and raises a global domain event tagged with
 * the data source's workspace Id. Marking as read updates the local flag, the owning channel and
 * both read events before sending the read notice to the server, which is skipped for the user's
 * own posts. Speech text and recording files are added by replacing Content with a new instance
 * and refreshing the last-modified time, which GetPastTimeFromLastModified measures from.
 */
using Plugin.Chat;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Chat.Models
{
    /// <summary>
    /// 投稿内容を表すクラスです。
    /// </summary>
    public class Post
    {
        private ChatDataSource _datasource;
        private DateTimeOffset _time;
        private DateTimeOffset _lastmodified;
        /// <summary>
        /// Sequence numbers already merged by AddSpeechText, so a repeated seq is dropped; the list
        /// lives only in this instance.
        /// </summary>
        private List<int> _seqs = new List<int>();

        /// <summary>
        /// 既読通知イベントです。新たな既読数がサーバから通知されたタイミングで発火します。
        /// </summary>
        public event EventHandler<PostReadEventArgs> Read;

        // NOTE:ユニットテスト用に介在させているのでInternalで。
        internal Post(ChatDataSource datasource, string id, IUser user, DateTimeOffset time, Content content, string channelId, string props, bool isAlreadyRead, int readUserNum)
        {
            this.Id = id;
            this.User = user;
            this.Content = content;
            this.Time = time;
            this.ChannelId = channelId;
            this.Props = props;
            this.IsAlreadyRead = isAlreadyRead;
            this.ReadUserNum = readUserNum;
            // Starts at construction time, not at the post time, so the measured age is that of
            // this object or its last local edit.
            this._lastmodified = DateTimeOffset.UtcNow;
            this._datasource = datasource;
        }

        internal Post(ChatDataSource datasource)
        {
            this._lastmodified = DateTimeOffset.UtcNow;
            this._datasource = datasource;
        }

        /// <summary>
        /// 投稿を一意に特定するためのIDです。
        /// </summary>
        public string Id
        {
            get;internal set;
        }

        /// <summary>
        /// この投稿ユーザーを取得します。
        /// </summary>
        public IUser User
        {
            get;internal set;
        }

        /// <summary>
        /// 投稿された日時を取得します。
        /// </summary>
        /// <exception cref="FormatException"></exception>
        public DateTimeOffset Time
        {
            get{ return this._time; }
            internal set
            {
                // The display string is derived once here, so TimeForDisplay reflects the clock at
                // assignment: a post from today gives only HH:mm such as 09:05, an earlier day of
                // the current year gives MM/dd HH:mm, and any other year the full yyyy/MM/dd
                // HH:mm; the '/' and ':' in these patterns are the current culture's separators.
                this._time = value;
                string format = "yyyy/MM/dd HH:mm";
                var dt = value.ToLocalTime();
                var now = DateTime.Now;
                if (dt.Date.Equals(now.Date))
                {
                    format = "HH:mm";
                }else if(dt.Date.Year == now.Date.Year)
                {
                    format = "MM/dd HH:mm";
                }
                this.TimeForDisplay = value.ToLocalTime().ToString(format);
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string TimeForDisplay { get; private set; }

        /// <summary>
        /// この投稿の内容を取得します。
        /// </summary>
        public Content Content
        {
            get;internal set;
        }

        /// <summary>
        /// この投稿が属するチャンネルIDを取得します。
        /// </summary>
        public string ChannelId
        {
            get;internal set;
        }

        /// <summary>
        /// 投稿のPropsを取得します。
        /// </summary>
        public string Props
        {
            get;internal set;
        }

        /// <summary>
        /// ログインユーザーが既読投稿かどうかを取得します。
        /// true:既読
        /// false:未読
        /// </summary>
        public bool IsAlreadyRead
        {
            get; internal set;
        }

        /// <summary>
        /// 既読件数
        /// </summary>
        public int ReadUserNum
        {
            get;internal set;
        }

        /// <summary>
        /// メッセージを読み込んだことにして、サーバー側に現在の日時を読み込んだ日時として記録します。
        /// また、チャンネル一覧の未読が消えます。
        /// </summary>
        /// <param name="myUserId">自分のユーザーID。</param>
        public async Task MarkReadAsync(string myUserId)
        {
            if (this.IsAlreadyRead) { return; } //すでに読んでいるならなにもしない
            // The flag is set and stored before any event or server call, so a second call made
            // while the first is still awaiting returns at once.
            this.IsAlreadyRead = true;
            this._datasource.UpdatePost(this);
            this._datasource.GetMyTeam(true).GetChannel(this.ChannelId).MarkRead(this.Id);
            
            try
            {
                // Handler exceptions are logged and swallowed so that neither event can stop the
                // other one or the server notice.
                GlobalDomainEvents.RaisePostRead(this, this._datasource.WorkspaceId, new PostReadEventArgs(this));
            }
            catch (Exception e)
            {
                EventLogger.LogError("ChatXamarinSDK", "既読イベントの処理中にエラーが発生しました。GlobalDomainEvents.RaisePostRead", e, false);
            }
            try
            {
                this.Read?.Invoke(this, new PostReadEventArgs(this));
            }
            catch (Exception e)
            {
                EventLogger.LogError("ChatXamarinSDK", "既読イベントの処理中にエラーが発生しました。", e, false);
            }

            //自分の投稿は既読通知しない
            if (myUserId == this.User.Id) { return; }

            // Runs last; if it throws, the post is already read locally and both events have
            // already fired.
            await this._datasource.PostReadAsync(myUserId, this.ChannelId, this.Id);
        }

        /// <summary>
        /// Stores a new read count and raises the same pair of events as MarkReadAsync, without
        /// touching IsAlreadyRead or calling the server.
        /// </summary>
        internal void SetReadUserNum(int num)
        {
            this.ReadUserNum = num;
            this._datasource.UpdatePost(this);
            try
            {
                GlobalDomainEvents.RaisePostRead(this, this._datasource.WorkspaceId, new PostReadEventArgs(this));
            }
            catch (Exception e)
            {
                EventLogger.LogError("ChatXamarinSDK", "既読件数通知イベントの処理中にエラーが発生しました。GlobalDomainEvents.RaisePostRead", e, false);
            }
            try
            {
                this.Read?.Invoke(this, new PostReadEventArgs(this));
            }
            catch (Exception e)
            {
                EventLogger.LogError("ChatXamarinSDK", "既読件数通知イベントの処理中にエラーが発生しました。", e, false);
            }
        }

        public void AddSpeechText(int seq, string text)
        {
            // A duplicate seq is ignored entirely: nothing is saved or raised.
            if (this._seqs.Contains(seq)) { return; }

            this._seqs.Add(seq);

            // Example: Message "Hello" plus text "world" gives "Hello\r\nworld"; an empty text
            // still records seq, refreshes the time, saves and raises the update event.
            var content = this.Content.Message;
            var file = this.Content.File;

            if (string.IsNullOrEmpty(text) == false)
            {
                if (string.IsNullOrEmpty(content) == false) { content += "\r\n"; }
                content += text;
            }
            // Content is replaced rather than edited, keeping any existing File.
            this.Content = new Content(content, file);
            this._lastmodified = DateTimeOffset.UtcNow;
            this._datasource.UpdatePost(this);
            GlobalDomainEvents.RaiseLocalPostUpdated(this, this._datasource.WorkspaceId, new PostUpdatedEventArgs(this));
        }

        /// <summary>
        /// 音声録音のパスを追加する
        /// </summary>
        /// <param name="info">ファイル情報。</param>
        /// <param name="filePath">録音ファイルのパス。</param>
        public void AddRocordFile(string info, string filePath)
        {
            var content = this.Content.Message;
            var file = this.Content.File;

            // Any existing file is discarded; the path serves as both the Uri and the file Id, and
            // the extension loses its dot, so a path ending in .m4a gives m4a. new Uri needs an
            // absolute path or it throws UriFormatException.
            file = File.CreateInstance(new Uri(filePath), System.IO.Path.GetExtension(filePath).TrimStart('.'), filePath, null);
            if (string.IsNullOrEmpty(info) == false)
            {
                file.FileInfo = info;
            }

            this.Content = new Content(content, file);
            this._lastmodified = DateTimeOffset.UtcNow;
            this._datasource.UpdatePost(this);
            GlobalDomainEvents.RaiseLocalPostUpdated(this, this._datasource.WorkspaceId, new PostUpdatedEventArgs(this));
        }

        /// <summary>
        /// Example: a post last modified 90 seconds ago returns 00:01:30; read-flag and read-count
        /// changes do not reset this.
        /// </summary>
        public TimeSpan GetPastTimeFromLastModified()
        {
            return DateTimeOffset.UtcNow - this._lastmodified;
        }

    }
    
}
