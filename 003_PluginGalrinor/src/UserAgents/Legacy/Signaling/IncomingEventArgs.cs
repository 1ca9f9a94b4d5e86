/*
 * Carries the talk ID and the O95H_v2_E message of an incoming call to event handlers. Both are
 * stored unchanged in the constructor and are read-only from outside, so a handler sees exactly
 * the message object the raiser passed.
 */
using System;

using Plugin.Galrinor.Models;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// 着信を受けた時に発生するイベントの引数クラス
    /// </summary>
    internal class IncomingEventArgs : EventArgs
    {
        /// <summary>
        /// トークID
        /// </summary>
        public string TalkId { get; private set; }

        /// <summary>
        /// 着信メッセージ
        /// </summary>
        public Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.O95H_v2_E Message { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="talkId">トークID</param>
        /// <param name="message">着信メッセージ</param>
        public IncomingEventArgs(string talkId, Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.O95H_v2_E message)
        {
            TalkId = talkId;
            Message = message;
        }
    }
}
