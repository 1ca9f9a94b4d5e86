/*
 * Video attachment whose thumbnail is built lazily on the first read of ThumbImage and retried
 * later whenever an attempt yields nothing.
 */
using System;
using Plugin.Chat.Video;
using mapi = Plugin.Chat.Models;
namespace Plugin.Chat.Models
{
    /// <summary>
    /// ビデオファイルを扱うクラス
    /// </summary>
    public class VideoFile : mapi.File
    {
        /// <summary>
        /// URIとファイルタイプを指定した<see cref="File"/>のインスタンスを初期化します。
        /// </summary>
        /// <param name="uri">URI。</param>
        /// <param name="extension">拡張子。</param>
        /// <param name="fileId">ファイルID。</param>
        /// <param name="downloader">ダウンロードに使用するダウンローダー。</param>
        public VideoFile(System.Uri uri, string extension, string fileId, IFileDownloader downloader)
            : base(uri, extension, fileId, downloader)
        {
            this._thumbImage = new Lazy<byte[]>(this.GenerateThumbImage);
        }

        /// <summary>
        /// Swapped for a fresh Lazy whenever generation gives no image, because a Lazy caches its
        /// first result, null included.
        /// </summary>
        Lazy<byte[]> _thumbImage;

        /// <summary>
        /// 付属のサムネイル画像を取得できます。
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public byte[] ThumbImage { get { return this._thumbImage.Value; } }

        private byte[] GenerateThumbImage()
        {
            // ローカル未存在でサムネイルを作ると、
            // 四角だけ出るやつが作られていたので、未存在であれば作らないように
            try
            {
                // When the file is not present locally, the current read gets null, but the field
                // now points at a new Lazy, so the next ThumbImage read tries again.
                if (!this.Exists())
                {
                    this._thumbImage = new Lazy<byte[]>(this.GenerateThumbImage);
                    return null;
                }

                var chatVideo = new ChatVideo();
                return chatVideo.GenerateThumbImage(this.Uri, 1);
            }
            catch (Exception)
            {
                // Any exception during generation is handled the same way: null for this read, a
                // retry on the next one.
                this._thumbImage = new Lazy<byte[]>(this.GenerateThumbImage);
            }
            return null;

        }
    }
}
