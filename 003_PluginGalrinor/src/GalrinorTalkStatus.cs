namespace Plugin.Galrinor
{
    /// <summary>
    /// None is the default (0), so an unset status reads as idle. Monitored is a state of its own,
    /// separate from Talking.
    /// </summary>
    public enum GalrinorTalkStatus
    {
        /// <summary>
        /// 状態無し
        /// </summary>
        None,
        /// <summary>
        /// 発呼中
        /// </summary>
        Calling,
        /// <summary>
        /// 着呼中
        /// </summary>
        InComming,
        /// <summary>
        /// 通話中
        /// </summary>
        Talking,
        /// <summary>
        /// 監視中
        /// </summary>
        Monitored,
        /// <summary>
        /// The name the app's pages use for None.
        /// </summary>
        Idle = None,
        Free = None,
        Ready = None,
        Standby = None,
        Incoming = InComming,
        Listening = Talking,
        Engaged = Talking,
    }
}
