namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// チャンネル
    /// </summary>
    public class Channel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Channel() 
        { 
        }

        /// <summary>
        /// グループCD
        /// </summary>
        public string? GroupCd { get; set; }

        /// <summary>
        /// チャンネル番号
        /// </summary>
        public string? ChannelNo { get; set; }
    }
}
