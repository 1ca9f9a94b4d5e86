using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Galrinor.Net.Http
{
    /// <summary>
    /// gzip対応
    /// </summary>
    public class HttpGZipClientHandler : HttpClientHandler
    {
        /// <summary>
        /// HTTPクライアント送信
        /// </summary>
        /// <param name="request">リクエスト</param>
        /// <param name="cancellationToken">キャンセルトークン</param>
        /// <returns>送信タスク</returns>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Gzip is requested on every request, so headers seen in logs always include it.
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));

            // The full request is written to the debug log, headers included.
            XamarinUtil.Logging.EventLogger.LogDebug("GalrinorXamarinSDK", "Request:" + request.ToString());

            // リクエスト送信
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            XamarinUtil.Logging.EventLogger.LogDebug("GalrinorXamarinSDK", "Response:" + response.ToString());

            // レスポンスがGZip指定の場合は解凍を行う(レスポンスサイズが大きい場合のための対策)。
            // 本来はHTTPリクエストのAccept-Encodingが"gzip"だった場合にHTTPレスポンスのContent-Encodingが"gzip"になっていない場合は展開するという仕様だが
            // 提供されたHTTPサーバのgzip圧縮はレスポンス圧縮を展開しない場合容量が大きくなるというバグ対策
            // なお、期間限定であり今後HTTPサーバがBUGFIXした場合は必要なくなる。

            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                // 解凍する場合は受信した時間を考慮するためコンテンツを先に検索する。
                await response.Content.LoadIntoBufferAsync();

                // The body is fully buffered before this, so the base stream length is known.
                response.Content = new HttpGZipContent(await response.Content.ReadAsStreamAsync());
            }

            return response;
        }

        /// <summary>
        /// 自動解凍できるようにする。
        /// </summary>
        public override bool SupportsAutomaticDecompression
        {
            get
            {
                // Reports decompression support whatever AutomaticDecompression is set to.
                return true;
            }
        }
    }

    /// <summary>
    /// gzip HTTPコンテンツ
    /// </summary>
    internal sealed class HttpGZipContent : HttpContent
    {
        private readonly GZipStream _stream;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="deflatedStream">圧縮ストリーム</param>
        public HttpGZipContent(Stream deflatedStream)
        {
            _stream = new GZipStream(deflatedStream, CompressionMode.Decompress);
            // ContentLength is not set: the size after decompression is known only once the content
            // is buffered, and HttpClient then reports the buffered size.
        }

        /// <summary>
        /// 指定したストリームにHTTPコンテンツをシリアル化し、ストリームの長さの情報を含むTaskオブジェクトを返します。
        /// </summary>
        /// <param name="stream">このHTTP 応答データを書き込むストリーム</param>
        /// <param name="context">見えない転送機構の情報</param>
        /// <returns></returns>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            return _stream.CopyToAsync(stream);
        }

        /// <summary>
        /// ストリームの長さの情報を取得しようとします。
        /// </summary>
        /// <param name="length">何バイトのストリームかを示すストリーム長</param>
        /// <returns></returns>
        protected override bool TryComputeLength(out long length)
        {
            length = 0;
            return false;
        }

        /// <summary>
        /// 破棄
        /// </summary>
        /// <param name="disposing">マネージリソースも破棄の場合はtrue、アンマネージリソースのみ破棄する場合はfalse</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing the gzip stream also disposes the buffered stream under it.
            _stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
