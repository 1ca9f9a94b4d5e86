namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 通話制御区分
    /// </summary>
    public enum TsuuwaControlKbns
    {
        /// <summary>
        /// 個別呼
        /// </summary>
        Kobetsu = 0,
        /// <summary>
        /// 音声タスク(FRA)
        /// </summary>
        VoiceTaskFra = 1,
        /// <summary>
        /// 参加タスク(DES)
        /// </summary>
        ParticipatingTaskDes = 2
    }
}
