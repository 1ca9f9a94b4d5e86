using Plugin.Galrinor.UserAgents.Legacy.Signaling;

namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// GGWエンドポイント
    /// </summary>
    public class GgwEndpoint
    {
        /// <summary>
        /// プロトコル
        /// </summary>
        public ProtocolType Protocol { get; set; }

        /// <summary>
        /// hostnameがIPアドレスかどうか
        /// </summary>
        public bool HostnameIsIpAddress { get; set; }

        /// <summary>
        /// GGWのホスト名
        /// </summary>
        public string Hostname { get; set; }

        /// <summary>
        /// ポート番号
        /// </summary>
        public int Port { get; set; }
    }
}
