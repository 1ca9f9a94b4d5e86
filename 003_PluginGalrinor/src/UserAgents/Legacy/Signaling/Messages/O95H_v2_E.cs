/*
 * Extends O95H_v2 with a 6-byte TCP relay endpoint placed right after the 24-byte base block,
 * which pushes the PSTN and crypt sections back by EXT_LENGTH. The constructor lets the base
 * derive offsets from 24, then recomputes them from 30. Create passes the enlarged base length to
 * the shared generic builder.
 */
using Plugin.Galrinor.Net;
using System;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// V2のリレーサーバー情報通知。
    /// O95H（v10）,O95H_X（v20）の後継。
    /// 内線情報取得応答に情報を乗せて送信する。
    /// バイナリをそのまま渡して変換するコンストラクタと、
    /// 指定したバイナリの長さ分配列を用意するコンストラクタがあります。
    /// </summary>
    class O95H_v2_E : O95H_v2
    {
        private const int EXT_LENGTH = 6;
        public O95H_v2_E(byte command, byte[] data)
            : base(command, data)
        {
            // The base offsets must be replaced, because the base would read bytes 24–29 as crypt
            // for 149 or as PSTN for 148. Example: the parameterless 30-byte 149 body gets crypt
            // at 24 from the base, and it is reset to -1 here because 30 is not more than 30.
            // Other commands keep the base offsets.
            switch (command)
            {
                case 149:
                    if (data.Length > BASE_INFO_LENGTH + EXT_LENGTH)
                    {
                        CryptStartIdx = BASE_INFO_LENGTH + EXT_LENGTH;
                    }
                    else
                    {
                        CryptStartIdx = -1;
                    }
                    break;
                case 148:
                    if (data.Length > BASE_INFO_LENGTH + EXT_LENGTH)
                    {
                        PstnStartIdx = BASE_INFO_LENGTH + EXT_LENGTH;
                        // Example: a 148 body of 38 bytes puts PSTN at 30, and crypt at 38 only
                        // when the length exceeds 38.
                        if (data.Length > PstnStartIdx + PSTN_INFO_LENGTH)
                        {
                            CryptStartIdx = PstnStartIdx + PSTN_INFO_LENGTH;
                        }
                        else
                        {
                            CryptStartIdx = -1;
                        }
                    }
                    else
                    {
                        PstnStartIdx = -1;
                        CryptStartIdx = -1;
                    }
                    break;
            }
        }

        public O95H_v2_E()
            : base((byte)149, new byte[BASE_INFO_LENGTH + EXT_LENGTH])
        {
        }

        /// <summary>
        /// The new modifier hides the base Create, so the call must go through O95H_v2_E to get the
        /// larger buffer. The returned object is an O95H_v2_E typed as O95H_v2.
        /// </summary>
        public new static O95H_v2 Create(bool use050, bool useCrypt = false)
        {
            return Create<O95H_v2_E>(BASE_INFO_LENGTH + EXT_LENGTH, use050, useCrypt);
        }

        /// <summary>
        /// UDP用のVoIPリレーサーバーを取得します。
        /// 従来のバイト数を削らないプロパティ。
        /// </summary>
        public IPEndPoint VoipRelayServerForUDP
        {
            // The UDP endpoint is the inherited VoipRelayServer, separate from the TCP endpoint at
            // offsets 24–29.
            get { return VoipRelayServer; }
            set { VoipRelayServer = value; }
        }

        /// <summary>
        /// TCP用のVoIPリレーサーバーを取得します。
        /// 長さを削ったプロパティ。
        /// ※【重要】配列の順序がUDPと違う為、流用不可です。
        /// </summary>
        public IPEndPoint VoipRelayServerForTCP
        {
            get
            {
                // Bytes 24–27 hold the address and bytes 28–29 hold the port, high byte first.
                var start = BASE_INFO_LENGTH;
                var ip = GetField(start + 0).ToString() + "."
                    + GetField(start + 1).ToString() + "."
                    + GetField(start + 2).ToString() + "."
                    + GetField(start + 3).ToString();

                var port = BitConverter.ToUInt16(GetField(start + 4, 2).Reverse().ToArray(), 0);

                return new IPEndPoint(ip, port);
            }
            set
            {
                // The address must format as dotted IPv4 with four parts for Convert.ToByte.
                var ip = value.Address.ToString().Split('.');
                var port = value.Port;
                var start = BASE_INFO_LENGTH;
                SetField(start + 0, Convert.ToByte(ip[0]));
                SetField(start + 1, Convert.ToByte(ip[1]));
                SetField(start + 2, Convert.ToByte(ip[2]));
                SetField(start + 3, Convert.ToByte(ip[3]));
                SetField(start + 4, BitConverter.GetBytes((ushort)port).Reverse().ToArray());
            }
        }
    }
}
