/*
 * Full VoIP port notice content in eleven bytes: the UA code at 0 and 1, the port at 2 to 5 as a
 * 32-bit value with the high byte first, the protocol type at byte 6 and the IPv4 octets at 7 to
 * 10. Parse uses this class for command 0x25 whenever the content is not exactly two bytes, so
 * shorter contents can reach it, and the IP property checks the length first.
 */
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// VoIPポート番号通信信号
    /// </summary>
    internal class O25H_E : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O25H_E(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O25H_E()
            : base(new byte[11])
        {
        }

        #endregion

        /// <summary>
        /// 呼出しSV番号
        /// </summary>
        public ushort UaCd
        {
            get { return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0); }
            set { SetField(0, BitConverter.GetBytes(value).Reverse().ToArray()); }
        }

        /// <summary>
        /// VoIP通信ポート番号
        /// </summary>
        public int VoipLocalPort
        {
            // Example: bytes 00 00 13 C4 read as port 5060.
            get { return BitConverter.ToInt32(GetField(2, 4).Reverse().ToArray(), 0); }
            set
            {
                var bytes = value;
                SetField(2, BitConverter.GetBytes(bytes).Reverse().ToArray());
            }
        }

        /// <summary>
        /// 通信種別
        /// </summary>
        public ProtocolType ProtocolType
        {
            get { return (ProtocolType)GetField(6); }
            set { SetField(6, (byte)value); }
        }

        /// <summary>
        /// VoIP通信IPv4アドレス
        /// </summary>
        public string VoipLocalIP
        {
            get
            {
                if (ToBytes().Length > 9)
                {
                    return Convert.ToString(GetField(7)) + "." + Convert.ToString(GetField(8)) + "." +
                            Convert.ToString(GetField(9)) + "." + Convert.ToString(GetField(10));
                }
                return string.Empty;
            }
            set
            {
                // A null value or short content leaves the bytes unchanged; each dotted part is
                // parsed as a decimal byte, and Convert.ToByte throws for parts above 255.
                if (ToBytes().Length > 9 && value != null)
                {
                    var ips = value.Split('.');
                    SetField(7, Convert.ToByte(ips[0]));
                    SetField(8, Convert.ToByte(ips[1]));
                    SetField(9, Convert.ToByte(ips[2]));
                    SetField(10, Convert.ToByte(ips[3]));
                }
            }
        }
    }
}
