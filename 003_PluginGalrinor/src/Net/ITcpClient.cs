/*
 * Abstracts a TCP connection. It connects asynchronously by endpoint or by host and port, each
 * with a timeout and optional SSL, and offers blocking and async reads and writes, a connection
 * check, Close and disposal.
 */
using System;
using System.Threading.Tasks;

namespace Plugin.Galrinor.Net
{
    public interface ITcpClient : IDisposable
    {
        bool DataAvailable { get; }
        int ReceiveBufferSize { set; get; }
        Task ConnectAsync(IPEndPoint endPoint, TimeSpan timeout, bool ssl = false);
        Task ConnectAsync(string host, int port, TimeSpan timeout, bool ssl = false);
        bool IsConnected();
        void Close();
        void Write(byte[] buffer, int offset, int count);
        Task WriteAsync(byte[] buffer, int offset, int count);
        /// <summary>
        /// Read takes its own timeout, while ReadAsync takes a cancellation token instead.
        /// </summary>
        int Read(byte[] buffer, int offset, int count, TimeSpan timeout);
        Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken);
    }
}
