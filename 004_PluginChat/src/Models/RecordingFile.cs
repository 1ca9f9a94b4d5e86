using mapi = Plugin.Chat.Models;
using msg = Plugin.Chat.Messages;
namespace Plugin.Chat.Models
{
    /// <summary>
    /// 録音ファイルを扱うクラス
    /// </summary>
    public class RecordingFile : mapi.File
    {
        /// <summary>
        /// URIとファイルタイプを指定した<see cref="File"/>のインスタンスを初期化します。
        /// </summary>
        /// <param name="uri">URI。</param>
        /// <param name="extension">拡張子。</param>
        /// <param name="fileId">ファイルID。</param>
        public RecordingFile(System.Uri uri, string extension, string fileId) : base(uri, extension, fileId, null)
        {
            
        }
    }
}
