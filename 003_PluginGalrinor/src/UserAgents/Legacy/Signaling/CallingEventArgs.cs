/*
 * Carries the talk ID and the Models.Peer of an incoming call to event handlers. Both are stored
 * as given, with no null check, and the private setters keep them fixed afterwards.
 */
using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// 着信を受けた時に発生するイベントの引数クラス
    /// </summary>
    internal class CallingEventArgs : EventArgs
    {
        /// <summary>
        /// トークID
        /// </summary>
        public string TalkId { get; private set; }

        /// <summary>
        /// 着信先情報
        /// </summary>
        public Models.Peer Peer { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="talkId">トークID</param>
        /// <param name="peer">着信先情報</param>
        public CallingEventArgs(string talkId, Models.Peer peer)
        {
            TalkId = talkId;
            Peer = peer;
        }
    }
}
