using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Plugin.MLoca.Net.Http
{
    /// <summary>
    /// Provides HTTP content based on a decompressed (inflated) stream of content.
    /// </summary>
    internal sealed class HttpGZipContent : HttpContent
    {
        #region Fields

        /// <summary>
        /// Reads from the buffered compressed stream. Disposing this content disposes both streams.
        /// </summary>
        private readonly GZipStream _stream;

        #endregion
        #region Constructors

        public HttpGZipContent(Stream deflatedStream)
        {
            _stream = new GZipStream(deflatedStream, CompressionMode.Decompress);
            // ContentLength is not set: the inflated length is known only once the content is
            // buffered, and HttpClient then reports the buffered size.
        }

        #endregion

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // Reads the inflating stream once. It is never rewound.
            return _stream.CopyToAsync(stream);
        }

        protected override bool TryComputeLength(out long length)
        {
            length = 0;
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            _stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
