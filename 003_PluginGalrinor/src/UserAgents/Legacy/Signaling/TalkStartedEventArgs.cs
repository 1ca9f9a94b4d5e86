/*
 * Carries what handlers need when a call starts: the talk ID, the peer, the destination's UACCd,
 * an optional session ID and whether in-call text is enabled. TalkId, Peer and UACCd are fixed at
 * construction, while SessionId and IsSpeechTpTextEnabled have public setters, so any handler can
 * change them after the event is raised.
 */
using System;

using Plugin.Galrinor.Models;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// 通話が開始された時に発生するイベントの引数クラス
    /// </summary>
    internal class TalkStartedEventArgs : EventArgs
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
        /// 宛先の統合コード
        /// </summary>
        public UInt16 UACCd { get; private set; }

        /// <summary>
        /// セッションID
        /// </summary>
        public Guid? SessionId { get; set; }

        /// <summary>
        /// 通話内テキスト機能が有効(アプリから使用可能との認識)かどうか
        /// </summary>
        public bool IsSpeechTpTextEnabled { get; set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="talkId">トークID</param>
        /// <param name="peer">着信先情報</param>
        public TalkStartedEventArgs(
            string talkId, Peer peer, UInt16 uacCd, Guid? sessionId = null,
            bool isSpeechTpTextEnabled = false)
        {
            TalkId = talkId;
            Peer = peer;
            UACCd = uacCd;
            // Stays null when the caller leaves the argument out; IsSpeechTpTextEnabled likewise
            // defaults to false.
            SessionId = sessionId;
            IsSpeechTpTextEnabled = isSpeechTpTextEnabled;
        }
    }
}
