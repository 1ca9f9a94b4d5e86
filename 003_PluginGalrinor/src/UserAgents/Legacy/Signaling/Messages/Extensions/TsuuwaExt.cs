/*
 * Encodes the type-0x02 call extension that O9AH reads. Byte 0 holds a compulsion flag in bit 7
 * and TsuuwaKbn in bits 0–6, and bytes 1–2 hold SrcUaCd, high byte first. After that the layout
 * depends on the kind. Channel carries a count byte, an optional group byte and a two-byte
 * ChannelNo. Every other kind carries a group count followed by the group IDs. The parsing
 * constructor and GetContentBytes follow this same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions
{
    /// <summary>
    /// 通話拡張
    /// </summary>
    public class TsuuwaExt : Ext
    {
        public TsuuwaExt() : base(0x02)
        {
            this.GroupIDs = new List<byte>();
            this.ChannelNo = 0;
        }

        public TsuuwaExt(byte[] content) : base(0x02)
        {
            // Masking with 0x7F keeps the compulsion bit out of the kind; first byte 0x85 decodes
            // to kind value 5 with IsCompulsion true.
            TsuuwaKbn = (TsuuwaKbns)(content[0] & 0x7F);
            IsCompulsion = ((content[0] >> 7) == 0x1);
            SrcUaCd = ArrayUtil.ToUInt16(content, 1, 2, true);

            if (TsuuwaKbn == TsuuwaKbns.Channel)
            {
                // A Channel payload of seven or more bytes carries a group byte at offset 4 and
                // ChannelNo at 5–6. A shorter one has no group and carries ChannelNo at 4–5. Byte
                // 3 is not read in either case.
                if (content.Length >= 7)
                {
                    GroupIDs = new List<byte> { content[4] };
                    ChannelNo = ArrayUtil.ToUInt16(content, 5, 2, true);
                }
                else
                {
                    this.GroupIDs = new List<byte>();
                    this.ChannelNo = ArrayUtil.ToUInt16(content, 4, 2, true);
                }
            }
            else
            {
                // For non-channel kinds, byte 3 is the group count and the IDs start at offset 4;
                // the content must hold 4 + count bytes. ChannelNo is always 0 in this branch.
                byte groupCount = content[3];
                if (groupCount == 0)
                {
                    GroupIDs = new List<byte>();
                }
                else
                {
                    GroupIDs = new List<byte>(new byte[groupCount]);
                    for (int i = 0; i < groupCount; i++)
                    {
                        GroupIDs[i] = content[4 + i];
                    }
                }
                ChannelNo = 0;
            }
        }

        protected override byte[] GetContentBytes()
        {
            var buff = new List<byte>();

            if (this.IsCompulsion)
            {
                // OR-ing 0x80 sets the compulsion bit above the 7-bit kind.
                buff.Add((byte)(0x80 | (byte)this.TsuuwaKbn));
            }
            else
            {
                buff.Add((byte)(this.TsuuwaKbn));
            }

            buff.AddRange(BitConverter.GetBytes(this.SrcUaCd).Reverse());

            if (this.TsuuwaKbn == TsuuwaKbns.Channel)
            {
                // The count byte is always 1 for Channel, even when GroupIDs is empty. In that
                // case only ChannelNo follows, giving a six-byte payload that the parser reads
                // with its short form.
                buff.Add(0x01);
                if (this.GroupIDs.Count >= 1)
                {
                    buff.Add(this.GroupIDs[0]);
                }
                // ChannelNo is written high byte first; channel 300 becomes 01 2C.
                buff.AddRange(BitConverter.GetBytes(this.ChannelNo).Reverse());
            }
            else
            {
                // Example: a non-channel call to groups [5, 7] writes 02 05 07 after the UA code.
                buff.Add((byte)(this.GroupIDs.Count));
                buff.AddRange(this.GroupIDs.ToArray());
            }

            return buff.ToArray();
        }

        /// <summary>
        /// 送信元のUA-CD　※宛グループ同一CD内UAのUA-CD値
        /// </summary>
        public UInt16 SrcUaCd { get; set; }

        /// <summary>
        /// 通話強制判定
        /// </summary>
        public bool IsCompulsion { get; set; }

        /// <summary>
        /// 通話区分
        /// </summary>
        public TsuuwaKbns TsuuwaKbn { get; set; }

        /// <summary>
        /// グループ宛の場合に有効 宛先のグループCD <para />※宛グループ数分のグループCD値<para />※宛グループ数が17以上の場合は5(通話種別=グループ指定同報)<para />
        /// </summary>
        public List<byte> GroupIDs
        {
            get;
            private set;
        }

        /// <summary>
        /// チャネルの番号
        /// </summary>
        public UInt16 ChannelNo { get; set; }
    }
}
