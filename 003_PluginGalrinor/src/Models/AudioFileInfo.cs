using System;

namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// 音声ファイル情報
    /// </summary>
    public class AudioFileInfo
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public AudioFileInfo(string path, TimeSpan times)
        {
            // Values are stored unchecked; a null path or zero duration is kept.
            this.Path = path;
            this.Times = times;
        }

        /// <summary>
        /// パス
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// 再生時間
        /// </summary>
        public TimeSpan Times { get; private set; }
    }
}
