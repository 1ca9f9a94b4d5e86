/*
 * HTTP handler that asks for gzip and logs each request and response at debug level. It inflates
 * gzip-encoded responses by replacing their content with HttpGZipContent.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Plugin.XamarinUtil.Logging;

namespace Plugin.MLoca.Net.Http
{
    public class HttpGZipClientHandler : HttpClientHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Adds gzip to Accept-Encoding on each send, so a request object sent twice carries
            // the value twice.
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            EventLogger.LogDebug("MLocaXamarinSDK", "Request:" + request.Method + " " + request.RequestUri);
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            EventLogger.LogDebug("MLocaXamarinSDK", "Response:" + response.ToString());
            if (response.Content.Headers.ContentEncoding.Contains("gzip"))
            {
                // The compressed body is buffered first, so the stream read next holds all of it.
                // The new content does not copy the old Content-Encoding header.
                await response.Content.LoadIntoBufferAsync();
                // decompress content for response
                response.Content = new HttpGZipContent(await response.Content.ReadAsStreamAsync());
            }

            return response;
        }

        /// <summary>
        /// Reports support for decompression, which SendAsync above performs itself.
        /// </summary>
        public override bool SupportsAutomaticDecompression
        {
            get { return true; }
        }
    }
}
