namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// チャンネル
    /// </summary>
    public class Channel
    {
        /// <summary>
        /// グループ
        /// </summary>
        public Group Group { get; set; }

        /// <summary>
        /// チャンネル番号
        /// </summary>
        public int[] Nos { get; set; }
    }
}
