/*
 * Reads and writes a message body made of a two-byte UaCd, one TsuuwaStatus byte, then a chain of
 * extensions. Each extension is a type byte, a total length byte that counts the two header bytes,
 * and a payload, and a zero type byte ends the chain. The parsing constructor walks the chain,
 * builds a SetsuzokusakiExt from type 1 and a TsuuwaExt from type 2, and skips unknown types.
 * ToBytes rebuilds the body from the properties, not from the received bytes.
 */
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// ユーザーエージェント登録取消通知メッセージ
    /// </summary>
    public class O9AH : McMessageContent
    {
        /// <summary>
        /// 新規作成
        /// </summary>
        public O9AH() : base(new byte[] { })
        {
            // A new message carries both extensions with default values. A parsed message keeps
            // null for any extension missing from the data, and ToBytes skips nulls.
            this.Tsuuwa = new TsuuwaExt();
            this.Setsuzokusaki = new SetsuzokusakiExt();
        }

        /// <summary>
        /// 受信電文
        /// </summary>
        public O9AH(byte[] data) : base(data)
        {
            const int extStart = 3;
            byte length = 0;
            // At least UaCd and the status byte are required.
            if (data.Length < extStart)
            {
                throw new FormatException();
            }
            // data[0] is the high byte of UaCd.
            UaCd = BitConverter.ToUInt16(new byte[] { data[1], data[0] }, 0);
            this.TsuuwaStatus = (TsuuwaStatus)data[2];

            for (var i = extStart; i < data.Length; i += length)
            {
                // A zero type ends the chain; reaching the end of data without one is also
                // accepted.
                if (data[i] == 0)
                {
                    break;
                }

                if (i + 1 >= data.Length)
                {
                    throw new FormatException();
                }

                length = data[i + 1];

                // A length under 2 would leave i stuck on the same header, and a length past the
                // end would read beyond data. Example: 01 08 with 6 payload bytes gives
                // SetsuzokusakiExt six bytes, and the next extension starts 8 bytes on.
                if (length < 2 || i + length > data.Length)
                {
                    throw new FormatException();
                }

                switch (data[i])
                {
                    case 1:
                        // If a type appears twice, the later one replaces the earlier.
                        Setsuzokusaki = new SetsuzokusakiExt(ArrayUtil.GetRange(data, i + 2, length - 2));
                        break;
                    case 2:
                        Tsuuwa = new TsuuwaExt(ArrayUtil.GetRange(data, i + 2, length - 2));
                        break;
                }
            }
        }

        public override byte[] ToBytes()
        {
            var list = new List<byte>();
            //[UA ID]
            list.AddRange(BitConverter.GetBytes(this.UaCd).Reverse());
            //[通話状態]
            list.Add((byte)this.TsuuwaStatus);
            // Setsuzokusaki is written before Tsuuwa, each as its own ToBytes output, and then the
            // zero terminator follows.
            if (this.Setsuzokusaki != null)
            {
                list.AddRange(this.Setsuzokusaki.ToBytes());
            }
            if (this.Tsuuwa != null)
            {
                list.AddRange(this.Tsuuwa.ToBytes());
            }
            //00ヘッダ
            list.Add(0);

            return list.ToArray();
        }

        /// <summary>
        /// UA-CD
        /// </summary>
        public UInt16 UaCd
        {
            get;
            set;
        }

        /// <summary>
        /// 通話状態
        /// </summary>
        public TsuuwaStatus TsuuwaStatus { get; set; }

        /// <summary>
        /// 設定先
        /// </summary>
        public SetsuzokusakiExt Setsuzokusaki
        {
            get;
            private set;
        }
        /// <summary>
        /// 通話
        /// </summary>
        public TsuuwaExt Tsuuwa
        {
            get;
            private set;
        }
    }
}
