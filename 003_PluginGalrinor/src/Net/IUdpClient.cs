/*
 * Abstracts a UDP socket. It offers Send, a begin/end receive pair, a blocking Recieve, Close,
 * disposal and Clone.
 */
using System;

namespace Plugin.Galrinor.Net
{
    public interface IUdpClient : IDisposable
    {
        int Available { get; }
        void Send(byte[] dgram, int bytes, IPEndPoint endPoint);

        IAsyncResult BeginRecieve(AsyncCallback callback, object state);
        /// <summary>
        /// Returns the datagram and writes the sender's address into the ref endpoint.
        /// </summary>
        byte[] EndRecieve(IAsyncResult asyncResult, ref IPEndPoint endPoint);

        /// <summary>
        /// 受信する
        /// </summary>
        /// <returns></returns>
        UdpReceiveResult Recieve();
        void Close();

        IUdpClient Clone();
    }
}
