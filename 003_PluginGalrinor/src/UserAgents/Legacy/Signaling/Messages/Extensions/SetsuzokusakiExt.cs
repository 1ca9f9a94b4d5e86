/*
 * Holds a 6-byte payload of type 0x01: four IPv4 address bytes, then a two-byte port. It maps
 * these bytes to and from an IPEndPoint. O9AH decodes its type-1 extension into this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions
{
    /// <summary>
    /// 設定先拡張
    /// </summary>
    public class SetsuzokusakiExt : Ext
    {
        private List<byte> _content;

        public SetsuzokusakiExt() : base(0x01)
        {
            //Setsuzokusaki(PC->SV) = Ipアドレス4byte+ポート番号2byte(Ɣ1)
            this._content = new List<byte>(new byte[6]);
        }

        public SetsuzokusakiExt(byte[] content) : base(0x01)
        {
            // Received bytes are kept as given; a payload shorter than six bytes makes
            // VoipRelayServer throw when it is read.
            this._content = new List<byte>(content);
        }

        protected override byte[] GetContentBytes()
        {
            return this._content.ToArray();
        }

        /// <summary>
        /// VoIPリレーサーバー情報
        /// </summary>
        public IPEndPoint VoipRelayServer
        {
            get
            {
                string ip = (this._content[0].ToString() + "."
                    + this._content[1].ToString() + "."
                    + this._content[2].ToString() + "."
                    + this._content[3].ToString());

                // The port comes from bytes 4 and 5, which the setter writes high byte first.
                int port = ArrayUtil.ToUInt16(this._content, 4, 2, true);

                return new IPEndPoint(IPAddress.Parse(ip), port);
            }
            set
            {
                // The address must format as dotted IPv4 with four parts, because Convert.ToByte
                // parses each part into one byte.
                var ip = value.Address.ToString().Split('.');
                var port = value.Port;
                this._content[0] = Convert.ToByte(ip[0]);
                this._content[1] = Convert.ToByte(ip[1]);
                this._content[2] = Convert.ToByte(ip[2]);
                this._content[3] = Convert.ToByte(ip[3]);
                // GetBytes followed by Reverse puts the high byte first on a little-endian host;
                // port 5060 is stored as 13 C4.
                ArrayUtil.SetRange(this._content, 4, BitConverter.GetBytes((ushort)port).Reverse().ToArray());
            }
        }
    }
}
