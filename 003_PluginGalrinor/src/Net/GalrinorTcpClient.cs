/*
 * Defines a string-based endpoint type and a UDP receive result that the socket wrappers pass
 * around in place of the System.Net types. The UDP wrapper converts them to and from
 * System.Net.IPEndPoint when it sends and receives.
 */
using System;
using Plugin.XamarinUtil.Logging;
using Plugin.Jalsavel.Exceptions.Sockets;
using Android.Runtime;
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Net.Http;
using Plugin.Jalsavel;
using System.Net.Sockets;
using System.Net.Security;
using System.Net;

namespace Plugin.Galrinor.Net
{
    /// <summary>
    /// IPエンドポイント
    /// </summary>
    public class IPEndPoint
    {
        /// <summary>
        /// アドレス
        /// </summary>
        public string Address { get; private set; }

        /// <summary>
        /// ポート番号
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// UDP関係でのSourcePort=0を扱うための定義
        /// </summary>
        public static IPEndPoint Empty = new IPEndPoint("0.0.0.0", 0);

        /// <summary>
        /// 初期化
        /// </summary>
        public IPEndPoint(string address, int port)
        {
            this.Address = address;
            this.Port = port;
        }

        public override bool Equals(object obj)
        {
            if (this == obj) return true;

            return obj is IPEndPoint edp &&
                   this.Address == edp.Address &&
                   this.Port == edp.Port;
        }
    }

    /// <summary>
    /// UDP受信データ
    /// </summary>
    public class UdpReceiveResult
    {
        /// <summary>
        /// リモートエンドポイント
        /// </summary>
        public IPEndPoint RemoteEP { get; private set; }

        /// <summary>
        /// 受信データ
        /// </summary>
        public byte[] Buffer { get; private set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public UdpReceiveResult(IPEndPoint remoteEP, byte[] buffer)
        {
            this.RemoteEP = remoteEP;
            this.Buffer = buffer;
        }
    }
}
