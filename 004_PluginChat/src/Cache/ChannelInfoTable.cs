/*
 * SQLite table shapes: one row per channel, keyed by channel Id, holding reload and join times as
 * tick counts, and rows linking a channel Id to a user Id, both indexed for lookup.
 */
using SQLite;

namespace Plugin.Chat.Cache
{
    [Table("ChannelInfo")]
    public class ChannelInfoTable
    {
        public ChannelInfoTable()
        {

        }

        [PrimaryKey]
        public string Id { get; set; }
        public long ReloadedTime { get; set; }
        public long JoinedTime { get; set; }
    }

    public class LocalChannelTable
    {
        public LocalChannelTable()
        {
        }

        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string ChannelId { get; set; }

        [Indexed]
        public string UserId { get; set; }
    }
}
