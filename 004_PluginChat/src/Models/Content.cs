/*
 * Holds a post's message text and its attached file, or null when there is none; both are set once
 * in the constructor and are read-only afterwards.
 */
namespace Plugin.Chat.Models
{
    /// <summary>
    /// 投稿の内容（メッセージと添付ファイル）を表すクラスです。
    /// </summary>
    public class Content
    {
        public Content(string message, File file)
        {
            this.Message = message;
            this.File = file;
        }

        /// <summary>
        /// メッセージ本文。
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// 添付ファイル。ない場合はnull。
        /// </summary>
        public File File { get; private set; }
    }
}
