/*
 * Three-byte message body read and written in place through McMessageContent's GetField and
 * SetField. Bytes 0–1 hold UACCd, high byte first. Byte 2 packs a flag in bit 7 with a ReasonCds
 * code in bits 0–6. IsRequireReturn and ReasonCd share byte 2, and each keeps the other's bits, so
 * they can be set in either order.
 */
using Plugin.Galrinor.Net;
using System;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// バージョン2.0でV2化対応したリレーサーバー情報通知メッセージ申請却下通知
    /// </summary>
    class O95H_X : McMessageContent
    {
        /// <summary>
        /// 拒否理由コード
        /// </summary>
        public enum ReasonCds
        {
            /// <summary>通常局</summary>
            Tsuuwachu = 0x01,
            /// <summary>平曲局</summary>
            Heikyokuchu = 0x02,
            /// <summary>対象外UA</summary>
            NonTarget = 0x05,
            /// <summary>不許可UA</summary>
            NonRegist = 0x06,
            /// <summary>強制終話制御中</summary>
            NowCompulsion = 0x07,
            /// <summary>その他</summary>
            Etc = 0x7f,
            /// <summary>通話</summary>
            Busy = 0x08,
            /// <summary>帯域超過</summary>
            BandwidthOver = 0x09,
            /// <summary>98Hが返ってこない</summary>
            Timeout = 0x10,
            /// <summary>98Hの内容が非対応</summary>
            Denial = 0x11,
            /// <summary>契約情報照会の結果不許可</summary>
            NoContract = 0x12,
            /// <summary>ライセンスがない</summary>
            OverLimit = 0x13
        }

        public O95H_X(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// Three zero bytes give UACCd 0, IsRequireReturn true and a ReasonCd of 0, which no
        /// ReasonCds member names.
        /// </summary>
        public O95H_X()
            : base(new byte[3])
        {
        }

        /// <summary>
        /// UA ID
        /// </summary>
        public UInt16 UACCd
        {
            get
            {
                // The two bytes are reversed before BitConverter, so byte 0 is the high byte on a
                // little-endian host; bytes 01 2C give 300.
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
                // The flag is stored inverted: bit 7 clear reads as true.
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
                // Bit 7 is kept and the code is OR-ed in; every ReasonCds value fits in 7 bits.
                // Example: IsRequireReturn false with Busy stores 0x88.
                SetField(2, (byte)((0x80 & GetField(2)) | (byte)value));
            }
        }
    }
}
