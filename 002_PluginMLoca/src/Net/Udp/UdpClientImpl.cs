/*
 * Wraps one System.Net.Sockets.UdpClient behind IUdpClient. The constructors either open a new
 * socket bound to any local address and port, or adopt one passed in. Send, Close and Dispose then
 * forward to that socket. After Dispose the field is null, so a later Send or Close throws
 * NullReferenceException.
 */
using System;

namespace Plugin.MLoca.Net.Udp
{
    internal class UdpClientImpl : IUdpClient, IDisposable
    {
        private bool _isInitialized;
        private global::System.Net.Sockets.UdpClient _udp;

        public UdpClientImpl()
        {
            PlatformInitialize();
        }

        public UdpClientImpl(object udpclient)
        {
            PlatformInitialize(udpclient);
        }

        public void Close()
        {
            PlatformClose();
        }

        public void Dispose()
        {
            PlatformDispose();
        }

        public void Send(byte[] dgram, int bytes, IPEndPoint endPoint)
        {
            PlatformSend(dgram, bytes, endPoint);
        }

        public void PlatformInitialize()
        {
            try
            {
                // Disposes any earlier socket first and ignores errors from doing so, so calling
                // this again replaces the socket.
                if (_udp != null)
                {
                    _udp.Dispose();
                }
            }
            catch { }

            // Port 0 lets the system pick a free local port, and IPAddress.Any binds on all
            // interfaces.
            var localEp = new global::System.Net.IPEndPoint(global::System.Net.IPAddress.Any, 0);
            int tryCount = 1;
            while (true)
            {
                try
                {
                    _udp = new global::System.Net.Sockets.UdpClient();
                    _udp.Client.SetSocketOption(global::System.Net.Sockets.SocketOptionLevel.Socket, global::System.Net.Sockets.SocketOptionName.IpTimeToLive, true);
                    _udp.Client.Bind(localEp);
                    break;
                }
                catch
                {
                    // The socket is created and bound at most twice. A second failure is rethrown
                    // to the caller.
                    if (tryCount >= 2) throw;
                    tryCount++;
                }
            }
        }

        private void PlatformInitialize(object udp)
        {
            try
            {
                if (_udp != null)
                {
                    _udp.Dispose();
                }
            }
            catch { }

            // The object must be a System.Net.Sockets.UdpClient, or the cast throws
            // InvalidCastException. A null is stored as is.
            _udp = (global::System.Net.Sockets.UdpClient)udp;
        }

        public void PlatformClose()
        {
            _udp.Close();
        }

        public void PlatformDispose()
        {
            // The field is cleared so the socket is not disposed again by a later
            // PlatformInitialize.
            _udp.Dispose();
            _udp = null;
        }

        public void PlatformSend(byte[] dgram, int bytes, IPEndPoint endPoint)
        {
            // IPAddress.Parse throws FormatException when Address is not a numeric IP, so host
            // names fail here.
            _udp.Send(dgram, bytes, new global::System.Net.IPEndPoint(global::System.Net.IPAddress.Parse(endPoint.Address), endPoint.Port));
        }
    }
}
