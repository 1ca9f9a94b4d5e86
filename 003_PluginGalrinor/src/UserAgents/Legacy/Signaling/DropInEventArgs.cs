/*
 * Carries the talk ID and the O9AH message of a drop-in event to handlers. The constructor stores
 * both references as given, without checks, and the private setters keep them fixed for the life
 * of the object.
 */
using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// 途中参加を受けた時に発生するイベントの引数クラス
    /// </summary>
    internal class DropInEventArgs : EventArgs
    {
        /// <summary>
        /// トークID
        /// </summary>
        public string TalkId { get; private set; }

        /// <summary>
        /// 着信メッセージ
        /// </summary>
        public Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.O9AH Message { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="talkId">トークID</param>
        /// <param name="message">着信メッセージ</param>
        public DropInEventArgs(string talkId, Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.O9AH message)
        {
            TalkId = talkId;
            Message = message;
        }
    }
}
