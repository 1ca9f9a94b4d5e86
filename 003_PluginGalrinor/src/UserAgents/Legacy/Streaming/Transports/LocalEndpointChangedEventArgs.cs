/*
 * Carries the endpoint UdpTransport switches to when a checking STUN reply shows a different
 * endpoint from the one in use, so handlers can pass the new one on.
 */
using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports
{
    /// <summary>
    /// UDPポートの確立後、ローカルエンドポイントに変更があった場合に発生するイベントの引数
    /// </summary>
    internal class LocalEndpointChangedEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="localendpoint"></param>
        public LocalEndpointChangedEventArgs(Net.IPEndPoint localendpoint)
        {
            LocalEndpoint = localendpoint;
        }

        /// <summary>
        /// ローカルエンドポイント
        /// </summary>
        public Net.IPEndPoint LocalEndpoint { get; private set; }
    }
}
