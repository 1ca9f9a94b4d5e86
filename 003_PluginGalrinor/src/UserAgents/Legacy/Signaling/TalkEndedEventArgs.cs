/*
 * Carries the talk ID and the O96H end-of-talk message to handlers when a call ends. The
 * constructor stores both as given, and the private setters keep them fixed, so every handler of
 * one event sees the same pair.
 */
using System;

using Plugin.Galrinor.Models;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    /// <summary>
    /// 通話が終了した時に発生するイベントの引数クラス
    /// </summary>
    internal class TalkEndedEventArgs : EventArgs
    {
        /// <summary>
        /// トークID
        /// </summary>
        public string TalkId { get; private set; }

        /// <summary>
        /// 終話メッセージ
        /// </summary>
        public Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.O96H Message { get; private set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="talkId">トークID</param>
        /// <param name="message">終話メッセージ</param>
        public TalkEndedEventArgs(string talkId, Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.O96H message)
        {
            TalkId = talkId;
            Message = message;
        }
    }
}
