/*
 * Carries the reason an attempt to answer an incoming call failed or timed out, as one
 * IncomingFailReason value fixed at construction. The enum groups its values by tens, and each
 * member after an explicit value is numbered on from it.
 */
using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// 着信応答が失敗、もしくはタイムアウトした時に発生するイベントの引数クラス
    /// </summary>
    internal class IncomingFailEventArgs : EventArgs
    {
        /// <summary>
        /// 着信応答失敗の要因
        /// </summary>
        public enum IncomingFailReason
        {
            /// <summary>
            /// 着信応答（１回目）
            /// </summary>
            TalkAccepting1 = 10,
            /// <summary>
            /// 着信応答（２回目）
            /// </summary>
            TalkAccepting2,
            /// <summary>
            /// 着信応答（３回目）
            /// </summary>
            TalkAccepting3,
            /// <summary>
            /// 着信応答
            /// </summary>
            Incomming1 = 20,
            /// <summary>
            /// 着信応答
            /// </summary>
            Incomming2,
            /// <summary>
            /// A third group starts here, so SendO1AH is 30 and TimeoutO1AH is 31, apart from
            /// TalkAccepting1 to 3 (10 to 12) and Incomming1 and 2 (20, 21).
            /// </summary>
            SendO1AH = 30,
            TimeoutO1AH,
        }

        /// <summary>
        /// 着信応答失敗の理由
        /// </summary>
        public IncomingFailReason Reason { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="reason">着信応答失敗の理由</param>
        public IncomingFailEventArgs(IncomingFailReason reason)
        {
            Reason = reason;
        }
    }
}
