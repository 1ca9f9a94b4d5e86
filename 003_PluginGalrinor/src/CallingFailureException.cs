using System;

namespace Plugin.Galrinor
{
    /// <summary>
    /// 発呼の失敗. Reasons refused by the server carry the server's reason code as their value;
    /// the others are decided on the handset.
    /// </summary>
    public class CallingFailureException : Exception
    {
        public enum FailReasons
        {
            NoInspection = 0x01,
            Meditation = 0x02,
            NoExist = 0x05,
            NoRegist = 0x06,
            NowUse = 0x07,
            Busy = 0x08,
            MachineOver = 0x09,
            Timeout = 0x10,
            Denial = 0x11,
            NoContract = 0x12,
            OverLimit = 0x13,
            Other = 0x7f,
            Unexpected = 0x100,
            NotAllowed,
            NowMonitored,
            OnVoiceCall,
            CanNotCompelTalk,
        }

        public FailReasons FailReason { get; private set; }

        public CallingFailureException(FailReasons failReason)
            : base(failReason.ToString())
        {
            FailReason = failReason;
        }
    }
}
