/*
 * Stores channel state and chat posts in one SQLite file through a single connection. Every method
 * uses that connection under the same lock, so calls from several threads run one at a time. The
 * constructor creates both tables when they are missing. Posts are keyed by id and ordered by
 * their Time ticks, which drive paging, pruning and the unread check.
 */
using Plugin.Chat.Cache;
using SQLite;
using System;
using System.Linq;

namespace Plugin.Chat.Repositories
{
    /// <summary>
    /// The workspace's SQLite cache: channel info and posts. Queries go through sqlite-net's LINQ,
    /// which passes values as parameters.
    /// </summary>
    internal class ChatRepository
    {
        /// <summary>
        /// Guards _con; each public method holds it for its whole query.
        /// </summary>
        private object _lock = new object();
        private SQLiteConnection _con;

        public ChatRepository(string path)
        {
            this._con = new SQLiteConnection(path);
            this._con.CreateTable<ChannelInfoTable>();
            this._con.CreateTable<PostTable>();
        }

        /// <summary>
        /// A channel never seen gets both times at DateTimeOffset.MinValue ticks (not set).
        /// </summary>
        public ChannelInfoTable GetChannelInfo(string channelId)
        {
            lock (this._lock)
            {
                // The default is returned but not stored; it reaches the table only through
                // SaveChannelInfo.
                return this._con.Find<ChannelInfoTable>(channelId) ?? new ChannelInfoTable()
                {
                    Id = channelId,
                    ReloadedTime = DateTimeOffset.MinValue.UtcTicks,
                    JoinedTime = DateTimeOffset.MinValue.UtcTicks,
                };
            }
        }

        public void SaveChannelInfo(ChannelInfoTable info)
        {
            // InsertOrReplace keys on the primary key, so saving an existing id overwrites that
            // row.
            lock (this._lock) { this._con.InsertOrReplace(info); }
        }

        public PostTable FindPost(string postId)
        {
            lock (this._lock) { return this._con.Find<PostTable>(postId); }
        }

        public void SavePost(PostTable post)
        {
            lock (this._lock) { this._con.InsertOrReplace(post); }
        }

        public bool DeletePost(string postId)
        {
            // True only when a row with that id existed and was removed.
            lock (this._lock) { return this._con.Delete<PostTable>(postId) > 0; }
        }

        public void DeletePostsBefore(long ticks)
        {
            // Strictly older: a post whose Time equals ticks stays.
            lock (this._lock) { this._con.Table<PostTable>().Delete(p => p.Time < ticks); }
        }

        /// <summary>
        /// The count posts nearest to ticks on the chosen side of it, oldest first if ascending.
        /// </summary>
        public PostTable[] GetPosts(string channelId, int count, long ticks, bool before, bool ascending)
        {
            lock (this._lock)
            {
                var query = this._con.Table<PostTable>().Where(p => p.ChannelId == channelId);
                // The SQL side sorts toward ticks so that Take keeps the nearest rows. Take posts
                // at 10, 20, 30, 40 and 50, with ticks 35 and count 2: before gives 30, 20, and
                // after gives 40, 50. A post exactly at ticks is on neither side.
                query = before ? query.Where(p => p.Time < ticks).OrderByDescending(p => p.Time) : query.Where(p => p.Time > ticks).OrderBy(p => p.Time);
                var rows = query.Take(count).ToList();
                // The final order is applied in memory to at most count rows; ascending turns 30,
                // 20 into 20, 30.
                return (ascending ? rows.OrderBy(p => p.Time) : rows.OrderByDescending(p => p.Time)).ToArray();
            }
        }

        public bool HasUnreadPost(string channelId)
        {
            lock (this._lock)
            {
                // Counts in SQL; true when at least one post of the channel is not marked read.
                return this._con.Table<PostTable>().Where(p => p.ChannelId == channelId && p.IsAlreadyRead == false).Count() > 0;
            }
        }
    }
}
