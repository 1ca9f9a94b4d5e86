/*
 * Event data carrying the file path of a tapped video.
 */
using System;

namespace Galrinor.Shared
{
    /// <summary>
    /// 動画タップ時のイベントハンドラ
    /// </summary>
    public class VideoTappedEventArgs : EventArgs
    {
        public string FilePath { get; set; }
    }
}
