/*
 * Models a team and its view of channels, users and the logged-in user's joined channels,
 * delegating lookups and changes to the data source. The joined-channel list loads on first
 * access, is wrapped once in a read-only list, and afterwards is only edited in place, so the
 * wrapper handed to callers stays live. Reloads are guarded by a lock and a timestamp that are
 * static and shared by every Team, and are skipped within three minutes of the previous attempt.
 * On the first load each channel's join time is recorded as its latest post time, or the current
 * time.
 */
using Plugin.Chat.Cache;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Sockets;

namespace Plugin.Chat.Models
{
    /// <summary>
    /// チームを表すクラスです。
    /// </summary>
    public class Team
    {
        private ChatDataSource _datasource;
        /// <summary>
        /// Static: one lock and one reload time serve all Team instances, so a reload by one team
        /// throttles reloads by any other.
        /// </summary>
        private static object _joinedchannellock = new object();
        private static DateTime _joinedchanneltime = DateTime.MinValue;
        private ObservableCollection<Channel> _joinedChannels;

        private ReadOnlyObservableList<Channel> _readOnlyJoinedChannels;

        // NOTE:ユニットテスト用に介在させているのでInternalで。
        internal Team(ChatDataSource datasource, string id, string name)
        {
            Id = id;
            Name = name;
            // Constructing any Team resets the shared reload time, so the next reload by an
            // already loaded Team is not throttled.
            _joinedchanneltime = DateTime.MinValue;
            this._datasource = datasource;
        }

        /// <summary>
        /// チームのIDを取得します。
        /// </summary>
        public string Id
        {
            get;
            private set;
        }

        /// <summary>
        /// チームの名前を取得します。
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// ログインユーザーが参加しているチャンネルの一覧を取得します。
        /// </summary>
        public ReadOnlyObservableList<Channel> JoinedChannels
        {
            get
            {
                // Created once around the loaded collection; this holds because that collection is
                // never replaced once set.
                if(this._readOnlyJoinedChannels == null) { this._readOnlyJoinedChannels = new ReadOnlyObservableList<Channel>(this.LoadedJoinedChannels); }
                return this._readOnlyJoinedChannels;
            }
        }

        /// <summary>
        /// まだロードしていないチャンネルがあったらロードして返却します。
        /// </summary>
        private ObservableCollection<Channel> LoadedJoinedChannels
        {
            get
            {
                // ReloadJoinedChannels takes the same lock again, which is allowed because C#
                // locks are reentrant for the thread holding them.
                lock (_joinedchannellock)
                {
                    if (this._joinedChannels == null) { this.ReloadJoinedChannels(); }
                }
                return this._joinedChannels;
            }
        }

        /// <summary>
        /// 指定したIDのチャンネルを取得します。
        /// </summary>
        /// <param name="id">チャンネルID。</param>
        public Channel GetChannel(string id)
        {
            // A null id throws here. Ids starting with U@ are self channels, built on demand so
            // messaging works without a listed channel; any other id returns null when no channel
            // matches.
            if (id.StartsWith("U@"))
            {
                //プライベートチャンネルのIDさえわかれば、メッセージの送信、メッセージ一覧の取得が可能。
                //スケルトンチャンネルを作成する必要がある。
                return this._datasource.GetOrCreateSelfChannel(id);
            }
            else
            {
                return this._datasource.Channels.FirstOrDefault(p => p.Id == id);
            }
        }

        /// <summary>
        /// キャッシュを更新します。
        /// </summary>
        public void RefreshCaches()
        {
            this._datasource.RefreshCaches();
        }

        /// <summary>
        /// 指定したサーチキーを持つチャンネルを取得します。
        /// </summary>
        public Channel GetChannelBySearchKey(string searchKey)
        {
            return this._datasource.Channels.FirstOrDefault(p => p.SearchKey == searchKey);
        }

        /// <summary>
        /// 指定したIDのユーザーを取得します。
        /// </summary>
        /// <param name="id">ユーザーID。</param>
        public User GetUser(string id)
        {
            return this._datasource.GetUsers(true).FirstOrDefault(p => p.Id == id);
        }

        /// <summary>
        /// このチームに参加しているユーザーを取得します。
        /// </summary>
        public System.Collections.Generic.IEnumerable<User> GetUsers()
        {
            return this._datasource.GetUsers(true).ToList();
        }

        public void EditUsername(string userId, string userName)
        {
            this._datasource.EditUsername(userId, userName);
        }

        /// <summary>
        /// 指定した二者間チャンネルを取得します。
        /// </summary>
        public Channel GetOrCreateDirectChannel(string myId, string peerUserId)
        {
            // Linear scan over all channels; a new direct channel is created only when no type D
            // channel lists both ids.
            foreach(var ch in this._datasource.Channels.Where(p => p.Type == "D"))
            {
                if(ch.DirectMemberIds.Contains(peerUserId) && ch.DirectMemberIds.Contains(myId))
                {
                    return ch;
                }
            }

            return this._datasource.CreateDirectChannel(myId, peerUserId);
        }

        /// <summary>
        /// 公開チャンネルを新規作成します。
        /// </summary>
        /// <param name="name">チャンネル名。</param>
        /// <returns>作成されたチャンネルを返します。すでに同じ名前のチャンネルが存在していた場合は作成済のチャンネルを返します。</returns>
        public Channel CreatePublicChannel(string name, string searchKey)
        {
            return this._datasource.CreatePublicChannel(name, searchKey);
        }

        /// <summary>
        /// 指定したチャンネルに参加します。
        /// </summary>
        /// <param name="channel">参加するチャンネル。</param>
        public void Join(Channel channel)
        {
            // Looked up again by Id so the instance added to the list is the data source's own,
            // not the caller's.
            var ch = this._datasource.Channels.FirstOrDefault(p => p.Id == channel.Id);
            if(ch == null)
            {
                throw new InvalidOperationException("存在しないチャンネルです。");
            }
            try
            {
                var chCD = this._datasource.GetChannelInfo(channel.Id);
                // A stored value equal to DateTimeOffset.MinValue ticks means no join time yet;
                // only then is the current time recorded, so rejoining keeps the first join time.
                // Failures here are ignored so the join still proceeds.
                if (chCD.JoinedTime == DateTimeOffset.MinValue.UtcTicks)
                {
                    var now = DateTimeOffset.Now.UtcTicks;
                    chCD.JoinedTime = now;
                    this._datasource.SaveChannelInfo(chCD);
                }
            }
            catch
            {
            }

            var userId = this._datasource.ChatUserId;
            // Membership is added in the data source before the local list changes.
            this._datasource.AddUserToChannel(channel.Id, userId);
            // The first load of the list may already hold the channel just joined.
            if (!this.LoadedJoinedChannels.Contains(ch)) this.LoadedJoinedChannels.Add(ch);
        }

        /// <summary>
        /// 指定したチャンネルから退出します。
        /// </summary>
        public void Leave(Channel channel)
        {
            var userId = this._datasource.ChatUserId;
            // The data source membership is removed first; the local entry is matched by Id, and a
            // channel not in the list is left as is.
            this._datasource.RemoveUserToChannel(channel.Id, userId);
            var ch = this.LoadedJoinedChannels.FirstOrDefault(p => p.Id == channel.Id);
            if (ch != null) { this.LoadedJoinedChannels.Remove(ch); }
        }

        internal void JoinToChannel(string channelId)
        {
            // Unlike Join, an unknown id is logged as a warning and ignored instead of throwing,
            // and an already listed id is left alone.
            var joinedch = this.LoadedJoinedChannels.FirstOrDefault(p => p.Id == channelId);
            if (joinedch == null)
            {
                var ch = this._datasource.Channels.FirstOrDefault(p => p.Id == channelId);
                if (ch == null)
                {
                    EventLogger.LogWarn("ChatXamarinSDK", "チャンネルID = " + channelId + "が存在しないため所属チャンネルに追加できませんでした。ロードされていないチーム内のチャンネルが存在していた可能性があります。");
                    return;
                }
                this.LoadedJoinedChannels.Add(ch);
            }
        }

        internal void ReloadJoinedChannels()
        {
            lock (Team._joinedchannellock)
            {
                // Throttle: once a list exists, a reload within three minutes of the last attempt
                // does nothing. The first load always proceeds.
                if(this._joinedChannels != null && (DateTime.Now - Team._joinedchanneltime) < TimeSpan.FromMinutes(3))
                {
                    return;
                }

                try
                {
                    var id = this._datasource.ChatUserId;
                    //メンション未読件数を更新する
                    this._datasource.RefreshMarkChannels();
                    var channels = this._datasource.GetJoinedChannels(id).ToList();
                    //自分の自身とのチャンネルを作る(ログインしたことがない人などは自分自身とのチャンネルが無いため不整合が発生する。なのでここで作る。)
                    var selfChannelId = "U@" + id;
                    if (channels.Any(p => p.Id == selfChannelId) == false)
                    {
                        //スケルトンチャンネルを作る
                        channels.Add(this._datasource.GetOrCreateSelfChannel(selfChannelId));
                    }
                    // Once loaded, the collection is reconciled in place instead of replaced, so
                    // the read-only wrapper and its subscribers keep seeing the changes.
                    if (this._joinedChannels != null)
                    {
                        //不整合がないか確認
                        foreach (var ch in this._joinedChannels.ToArray())
                        {
                            // The loop walks a ToArray snapshot because removing from the
                            // collection while enumerating it directly would throw.
                            var c = channels.FirstOrDefault(p => p.Id == ch.Id);
                            if (c == null)
                            {
                                //チャンネルが削除されたことによる不整合
                                this._joinedChannels.Remove(ch);
                            }
                        }
                        foreach (var ch in channels)
                        {
                            var c = this._joinedChannels.FirstOrDefault(p => p.Id == ch.Id);
                            if (c == null)
                            {
                                //MEMO: 新しく追加された。もしかしたら不整合?
                                //MEMO: スレッドセーフのため必ず自分の保持してるチャンネル一覧インスタンスに追加する。その際Idでのチェッ絶対必要。
                                this._joinedChannels.Add(ch);
                            }
                        }
                        return;
                    }
                    // First load only: record each channel's join time while it is still unset.
                    var now = DateTimeOffset.Now.UtcTicks;
                    foreach (var channel in channels)
                    {
                        //チャンネルの注目地点を記録しておく。
                        //注目地点
                        //1:最新の投稿。投稿がなくても読み込みが行われている場合は現時点の日時。
                        //2:未読の投稿、メンション。
                        try
                        {
                            // Example: if the newest local post is ten minutes old, its time is
                            // used; with no post, or a post time at or after now, now is used.
                            var fixedmarktime = now;
                            var lastpost = this._datasource.GetPostsFromLocalDataSource(channel.Id, 1, DateTimeOffset.Now.UtcTicks, true, false);
                            if(lastpost != null && lastpost.Length > 0)
                            {
                                //投稿がある場合は注目地点を最新の投稿日時にする
                                if (lastpost[0].Time.UtcTicks < now)
                                {
                                    fixedmarktime = lastpost[0].Time.UtcTicks;
                                }
                            }
                            //注目地点を記録する。
                            var chCD = this._datasource.GetChannelInfo(channel.Id);
                            // Only unset join times are written, so reloads never move an existing
                            // one; an error for one channel is swallowed and the loop continues
                            // with the next.
                            if (chCD.JoinedTime == DateTimeOffset.MinValue.UtcTicks)
                            {
                                chCD.JoinedTime = fixedmarktime;
                                this._datasource.SaveChannelInfo(chCD);
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Assigned only after every join time is handled; if anything above throws on
                    // the first load, the field stays null while the timestamp below still
                    // advances.
                    this._joinedChannels = new ObservableCollection<Channel>(channels);
                }
                finally
                {
                    // Set on every attempt, successful or not, which starts the next three-minute
                    // window.
                    Team._joinedchanneltime = DateTime.Now;
                }
            } // lock
        } // ReloadJoinedChannels
    }
}
