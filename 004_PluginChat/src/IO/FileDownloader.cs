/*
 * Downloads a chat file over HTTP and reports its progress. DownloadAsync sends an authorized GET
 * for the escaped file ID and streams the body into a side file next to the target, then moves
 * that file over the target. Along the way it sends percentages and a final success flag to a
 * FileDownloadProgress. Any failure is logged and reported as an unsuccessful completion rather
 * than thrown.
 */
using Plugin.XamarinUtil.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Plugin.Chat.IO
{
    /// <summary>
    /// チャットサービスからのファイルダウンロード実装クラス。GET &lt;url&gt;&lt;fileId&gt; with the
    /// Authorization header, saved through a temporary file so that a broken download leaves none.
    /// </summary>
    public class FileDownloader : IFileDownloader
    {
        private static readonly HttpClient _client = new HttpClient() { Timeout = TimeSpan.FromMinutes(5) };
        private string _url;
        /// <summary>
        /// Called on every download, so a renewed token is used without rebuilding the downloader.
        /// </summary>
        private Func<string> _authToken;

        public FileDownloader(string url, Func<string> authToken)
        {
            this._url = url;
            this._authToken = authToken;
        }

        public async Task DownloadAsync(string fileId, string filePath, FileDownloadProgress progress)
        {
            var success = false;
            try
            {
                // The escaped ID is appended directly, so _url must already end with its
                // separator; an ID such as a/b becomes a%2Fb.
                using (var request = new HttpRequestMessage(HttpMethod.Get, this._url + Uri.EscapeDataString(fileId)))
                {
                    request.Headers.TryAddWithoutValidation("Authorization", this._authToken());
                    // ResponseHeadersRead lets the call return once headers arrive, so the body is
                    // read in chunks instead of being buffered whole.
                    using (var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        // Without a Content-Length, total stays 0 and only completion is reported,
                        // never progress.
                        var total = response.Content.Headers.ContentLength ?? 0;
                        var tempPath = filePath + ".download";
                        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                        using (var input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (var output = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                        {
                            var buffer = new byte[81920];
                            long received = 0;
                            int read;
                            while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                            {
                                await output.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                                received += read;
                                // Percent of bytes so far, e.g. 40960 of 163840 gives 25;
                                // multiplying before dividing keeps integer division from
                                // truncating to 0.
                                if (total > 0) { progress?.OnProgressChanged((int)(received * 100 / total)); }
                            }
                        }
                        // Reached only after both streams are closed; the overwrite flag replaces
                        // any earlier file at filePath.
                        System.IO.File.Move(tempPath, filePath, true);
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogError(Constants.Tag, "Downloading the chat file " + fileId + " failed.", ex);
            }
            // Always reached, so each call reports exactly one completion, with false after any
            // exception.
            progress?.OnCompleted(success);
        }
    }

    /// <summary>
    /// ダウンロードの進捗。One per file; a later download reports to the same handlers.
    /// </summary>
    public class FileDownloadProgress : IFileDownloadProgress
    {
        public bool IsCompleted { get; private set; }

        public event EventHandler<DownloadFileProgressChangedEventArgs> ProgressChanged;

        public event EventHandler<DownloadFileCompletedEventArgs> Completed;

        internal void OnProgressChanged(int percentage)
        {
            this.ProgressChanged?.Invoke(this, new DownloadFileProgressChangedEventArgs(percentage));
        }

        internal void OnCompleted(bool success)
        {
            // Set before Completed is raised, so handlers already see the finished state.
            this.IsCompleted = true;
            this.Completed?.Invoke(this, new DownloadFileCompletedEventArgs(success));
        }
    }
}
