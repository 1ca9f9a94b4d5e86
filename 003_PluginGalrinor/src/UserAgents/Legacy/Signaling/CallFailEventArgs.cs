/*
 * Carries what handlers receive when an outgoing call fails: the talk ID and a reason code of type
 * O95H_X.ReasonCds. Both are set once in the constructor and cannot be changed from outside.
 */
using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// 発信が失敗した時に発生するイベントの引数クラス
    /// </summary>
    internal class CallFailEventArgs : EventArgs
    {
        /// <summary>
        /// トークID
        /// </summary>
        public string TalkId { get; private set; }

        /// <summary>
        /// 理由コード
        /// </summary>
        public Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.O95H_X.ReasonCds ReasonCd { get; private set; }

        /// <param name="talkId">トークID</param>
        /// <param name="reasonCd">理由コード</param>
        public CallFailEventArgs(string talkId, Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.O95H_X.ReasonCds reasonCd)
        {
            TalkId = talkId;
            ReasonCd = reasonCd;
        }
    }
}
