namespace Plugin.Galrinor
{
    /// <summary>
    /// 発呼先の決め方
    /// </summary>
    public enum CallSettingMode
    {
        /// <summary>最後に発信した相手</summary>
        CallTo,
        /// <summary>最後に着信した相手</summary>
        CallFrom,
        /// <summary>最後に通話した相手</summary>
        CallAny,
        /// <summary>固定の相手</summary>
        Fixed,
        Off,
        CALLALL = CallAny,
        ENABLE_FIXEDMODE = Fixed,
    }

    /// <summary>
    /// 固定発呼先の種類
    /// </summary>
    public enum CallFixedSettingType
    {
        TalkModeAll,
        TalkModeDispatcher,
        TalkModeDispatcherAll,
        TalkModeAround,
        TalkModeIndividual,
        TalkModeGroup,
        TalkModeGroupMain,
        TalkModeChannel,
        UserAgent = TalkModeIndividual,
        Group = TalkModeGroup,
        CHNO = TalkModeChannel,
        // Kinds of the end-call screens that no setting enables.
        None = 100,
        DeviceName,
        Wire,
        SENDRECVCALL,
        RELAYCALL,
        ABCSKL_A,
        ABCSKL_B,
        RADIOCALL_SP,
        RADIOCALL_STEREO,
        TELEVISIONCALL,
    }

    /// <summary>
    /// 発呼時の設定. CallFixedNum is the code, group or channel a fixed type needs.
    /// </summary>
    public interface ICallSetting
    {
        CallSettingMode CallMode { get; set; }
        CallFixedSettingType CallFixedType { get; set; }
        string CallFixedNum { get; set; }
        int MainGroupCd { get; set; }
    }
}
