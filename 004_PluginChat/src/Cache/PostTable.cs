using SQLite;

namespace Plugin.Chat.Cache
{
    /// <summary>
    /// A post kept on the handset. Time is in UTC ticks; FilePath is where its file is or will be
    /// saved; UserName and UserType "A" are kept for administrator posts only.
    /// </summary>
    [Table("Post")]
    public class PostTable
    {
        [PrimaryKey]
        public string Id { get; set; }

        [Indexed]
        public string ChannelId { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string UserType { get; set; }

        [Indexed]
        public long Time { get; set; }

        public string Text { get; set; }

        public string FileId { get; set; }

        public string FilePath { get; set; }

        public string FileInfo { get; set; }

        public string Props { get; set; }

        public bool IsAlreadyRead { get; set; }

        public int ReadUserNum { get; set; }
    }
}
