/*
 * Public call setup request content in thirteen bytes: the caller's UA code at 0 and 1, a flag and
 * instruction byte at 2, the relay server IPv4 address at 3 to 6 and its port at 7 and 8, a flag
 * and kind byte at 9, the called UA code at 10 and 11, and a relay time byte at 12. Parse creates
 * it for command 0x95 when the content is 13 bytes. Each property reads and writes its fixed
 * offset in the inherited byte list.
 */
using System;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// パブリック型通話設定要求信号データ
    /// </summary>
    internal class O95H : McMessageContent
    {
        /// <summary>
        /// 指示の取り得る値
        /// </summary>
        public enum Shijis
        {
            /// <summary>
            /// These values are stored in the low seven bits of byte 2.
            /// </summary>
            Connect = 0,
            Monitoring = 3,
            AbsenceConnect = 4,
        }

        /// <summary>
        /// Fixed at 0x95; the protected setter lets a subclass report a different command.
        /// </summary>
        private byte _command = 0x95;

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O95H(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O95H()
            : base(new byte[13])
        {
        }

        /// <summary>
        /// 指令
        /// </summary>
        public byte Command
        {
            get { return _command; }
            protected set { _command = value; }
        }

        /// <summary>
        /// 呼出しUA番号
        /// </summary>
        public ushort UACd
        {
            // The UA code is stored high byte first at bytes 0 and 1.
            get { return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0); }
            set
            {
                var bytes = BitConverter.GetBytes(value);
                SetField(0, bytes.Reverse().ToArray());
            }
        }

        /// <summary>
        /// 着呼側UA番号
        /// </summary>
        public ushort UACCd
        {
            get { return BitConverter.ToUInt16(GetField(10, 2).Reverse().ToArray(), 0); }
            set
            {
                var bytes = BitConverter.GetBytes(value);
                SetField(10, bytes.Reverse().ToArray());
            }
        }

        /// <summary>
        /// 折返し情報
        /// </summary>
        public bool IsRequireReturn
        {
            // A clear bit 7 means a return is required. Example: byte 2 equal to 0x83 reads false,
            // with Shiji Monitoring.
            get
            //7:折返確認要求
            { return (GetField(2) >> 7) == 0; }
            set
            {
                if (value)
                {
                    // Requiring a return writes 0 into bit 7 and declining writes 1; the low seven
                    // bits are kept.
                    SetField(2, (byte)((GetField(2) & 0x7F) | 0x00));
                }
                else
                {
                    SetField(2, (byte)((GetField(2) & 0x7F) | 0x80));
                }
            }
        }
        /// <summary>
        /// 指示
        /// </summary>
        public Shijis Shiji
        //6～0:指示
        {
            // Low seven bits of byte 2; the setter keeps bit 7 but does not mask the value.
            get { return (Shijis)(this.GetField(2) & 0x7F); }
            set { SetField(2, (byte)((GetField(2) & 0x80) | (byte)value)); }
        }

        /// <summary>
        /// VoIP折返し用サーバIPアドレス
        /// </summary>
        public Net.IPEndPoint VoipRelayServer
        {
            get
            {
                var address = Convert.ToString(GetField(3)) + "." + Convert.ToString(GetField(4)) + "." + Convert.ToString(GetField(5)) + "." + Convert.ToString(GetField(6));
                var port = BitConverter.ToUInt16(GetField(7, 2).Reverse().ToArray(), 0);

                return new Net.IPEndPoint(address, port);
            }
            set
            {
                // The address text is split on dots, so it must be in four-part dotted form; the
                // ushort cast keeps the port's low 16 bits.
                var bytes = value.Address.ToString().Split('.');
                var port = value.Port;
                SetField(3, Convert.ToByte(bytes[0]));
                SetField(4, Convert.ToByte(bytes[1]));
                SetField(5, Convert.ToByte(bytes[2]));
                SetField(6, Convert.ToByte(bytes[3]));
                SetField(7, (System.BitConverter.GetBytes((ushort)port)).Reverse().ToArray());
            }
        }

        /// <summary>
        /// 通話種別
        /// </summary>
        public TsuuwaKbns TsuuwaKbn
        {
            //6～0:通話種別
            get { return (TsuuwaKbns)this.GetField(9) & (TsuuwaKbns)0x7F; }
            // Bit 7 of byte 9, the compulsion flag, is kept.
            set { SetField(9, (byte)((GetField(9) & 0x80) | (byte)value)); }
        }

        /// <summary>
        /// 剣改フラグ
        /// </summary>
        public bool IsCompulsion
        //7:剣改フラグ
        {
            // Bit 7 of byte 9 is independent of the kind in the low seven bits.
            get { return (GetField(9) >> 7) == 1; }
            set
            {
                if (value)
                {
                    SetField(9, (byte)((GetField(9) & 0x7F) | 0x80));
                }
                else
                {
                    SetField(9, (byte)((GetField(9) & 0x7F) | 0x00));
                }
            }
        }

        /// <summary>
        /// 通話リレー時間(秒)
        /// </summary>
        public int TsuuwaKaijoTime
        {
            // Stored in 10-second units and read back multiplied by ten; example: 95 is stored as
            // 9 and read back as 90.
            get { return GetField(12) * 10; }
            set
            {
                // The check uses seconds, so the stored byte (value / 10) stays between 1 and 255.
                if (value < 10 || value > 2550)
                {
                    throw new ArgumentException();
                }
                //0x1E(30):300秒(5分)
                SetField(12, (byte)(value / 10));
            }
        }
    }
}
