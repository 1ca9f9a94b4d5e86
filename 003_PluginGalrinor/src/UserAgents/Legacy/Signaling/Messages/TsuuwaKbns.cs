namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// Explicit numbers: 8 and 10–15 are unused, and Group is 16.
    /// </summary>
    public enum TsuuwaKbns
    {
        Haishashitsu = 0,
        Kobetsu = 1,
        Eigyousho = 2,
        HaishaDenpyo = 3,
        Moyori = 4,
        HaishashitsuAll = 5,
        /// <summary>
        /// チャンネル
        /// </summary>
        Channel = 6,
        /// <summary>
        /// PSTN
        /// </summary>
        Pstn = 7,
        /// <summary>
        /// 監視
        /// </summary>
        Monitoring = 9,
        /// <summary>
        /// PTT通話・通知
        /// </summary>
        Group = 16
    }
}
