/*
 * Disposable datagram sender: Send writes a buffer to an endpoint; Close ends it.
 */
using System;
namespace Plugin.MLoca.Net.Udp
{
    public interface IUdpClient : IDisposable
    {
        void Send(byte[] dgram, int bytes, IPEndPoint endPoint);
        void Close();
    }
}
