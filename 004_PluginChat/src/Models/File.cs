using Plugin.Chat.IO;
using System;
using System.Threading.Tasks;

namespace Plugin.Chat.Models
{
    /// <summary>
    /// 投稿に添付されたファイルを表すクラスです。Uri is where the file is, or will be once
    /// downloaded, on the handset.
    /// </summary>
    public class File
    {
        private IFileDownloader _downloader;
        private FileDownloadProgress _downloadProgress;

        /// <summary>
        /// URIとファイルタイプを指定した<see cref="File"/>のインスタンスを初期化します。
        /// </summary>
        /// <param name="uri">URI。</param>
        /// <param name="extension">拡張子。</param>
        /// <param name="fileId">ファイルID。</param>
        /// <param name="downloader">ダウンロードに使用するダウンローダー。nullならダウンロードしない。</param>
        public File(Uri uri, string extension, string fileId, IFileDownloader downloader)
        {
            this.Uri = uri;
            this.Extension = extension;
            this.FileId = fileId;
            this._downloader = downloader;
        }

        /// <summary>
        /// Photos and videos, told by the extension, get their own types; others stay plain files.
        /// </summary>
        public static File CreateInstance(Uri uri, string extension, string fileId, IFileDownloader downloader)
        {
            switch ((extension ?? string.Empty).ToLowerInvariant())
            {
                case "jpg":
                case "jpeg":
                case "png":
                case "gif":
                case "bmp":
                    return new PhotoFile(uri, extension, fileId, downloader);
                case "mp4":
                case "mov":
                case "3gp":
                    return new VideoFile(uri, extension, fileId, downloader);
                default:
                    return new File(uri, extension, fileId, downloader);
            }
        }

        public Uri Uri { get; private set; }

        /// <summary>
        /// 拡張子（"."なし）。
        /// </summary>
        public string Extension { get; private set; }

        public string FileId { get; private set; }

        /// <summary>
        /// ファイルの付加情報。
        /// </summary>
        public string FileInfo { get; set; }

        /// <summary>
        /// The progress of Download(); null for a file made on this handset, which has no
        /// downloader.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public IFileDownloadProgress DownloadProgress
        {
            get
            {
                if (this._downloader == null) { return null; }
                if (this._downloadProgress == null) { this._downloadProgress = new FileDownloadProgress(); }
                return this._downloadProgress;
            }
        }

        public void UpdateFileId(string fileId)
        {
            this.FileId = fileId;
        }

        /// <summary>
        /// ファイルが端末に存在するかどうか。
        /// </summary>
        public bool Exists()
        {
            return System.IO.File.Exists(this.Uri.LocalPath);
        }

        /// <summary>
        /// ファイルをチャットサービスから取得して Uri の場所に保存します。結果は DownloadProgress に通知されます。
        /// </summary>
        public async Task Download()
        {
            if (this._downloader == null) { return; }
            await this._downloader.DownloadAsync(this.FileId, this.Uri.LocalPath, (FileDownloadProgress)this.DownloadProgress).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// 写真ファイルを扱うクラス
    /// </summary>
    public class PhotoFile : File
    {
        public PhotoFile(Uri uri, string extension, string fileId, IFileDownloader downloader)
            : base(uri, extension, fileId, downloader)
        {
        }
    }
}
