/*
 * Same three-byte body as O95H_X with a smaller ReasonCds set. UACd sits in bytes 0–1, high byte
 * first. Byte 2 holds an inverted return flag in bit 7 and the code in bits 0–6, and both are
 * accessed through GetField and SetField.
 */
using Plugin.Galrinor.Net;
using System;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// バージョン2.0でV2化対応したバージョン情報通知メッセージ完了通知
    /// </summary>
    class O96H : McMessageContent
    {
        /// <summary>
        /// 検索要否判断／結果コード
        /// </summary>
        public enum ReasonCds
        {
            /// <summary>必要／該当あり</summary>
            UARequest = 0x00,
            /// <summary>不必要／該当なし</summary>
            Mutsuwa = 0x01,
            /// <summary>その他</summary>
            Etc = 0x7f
        }

        public O96H()
            : base(new byte[3])
        {
        }

        public O96H(byte[] data)
            : base(data)
        {
        }

        public UInt16 UACd
        {
            get
            {
                return BitConverter.ToUInt16(GetField(0, 2).Reverse().ToArray(), 0);
            }
            set
            {
                var bytes = BitConverter.GetBytes(value);
                SetField(0, bytes.Reverse().ToArray());
            }
        }

        public bool IsRequireReturn
        {
            get
            {
                // True when bit 7 is 0, so a new zeroed message reports true.
                return (GetField(2) >> 7) == 0;
            }
            set
            {
                if (value)
                {
                    SetField(2, (byte)((GetField(2) & 0x7F) | 0x00));
                }
                else
                {
                    SetField(2, (byte)((GetField(2) & 0x7F) | 0x80));
                }
            }
        }

        /// <summary>
        /// 拒否理由
        /// </summary>
        public ReasonCds ReasonCd
        {
            get
            {
                return (ReasonCds)(GetField(2) & 0x7F);
            }
            set
            {
                // Bit 7 is preserved, so setting ReasonCd leaves IsRequireReturn unchanged;
                // Mutsuwa with return off stores 0x81.
                SetField(2, (byte)((GetField(2) & 0x80) | (byte)value));
            }
        }
    }
}
