/*
 * Event data carrying the file path of a tapped photo.
 */
using System;

namespace Galrinor.Shared
{
    /// <summary>
    /// 写真タップ時のイベントハンドラ
    /// </summary>
    public class PhotoTappedEventArgs : EventArgs
    {
        public string FilePath { get; set; }
    }
}
