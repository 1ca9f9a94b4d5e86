/*
 * Rejection body: UaCd in bytes 0–1, high byte first, then an extension chain from offset 2, with
 * no status byte. Types 0x81 and 0x82 are decoded into RejectInfoResponseExt and
 * RejectRegistResponseExt and appended to ExtParts in arrival order; other types are dropped.
 * ToBytes writes UaCd, each part's bytes in list order, then a terminating zero.
 */
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions.Reject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// ユーザーエージェント登録却下通知メッセージ
    /// </summary>
    class O9CH : McMessageContent
    {

        public O9CH() : base(new byte[] { })
        {
            // Both constructors produce a non-null list, so callers can add parts through
            // ExtParts.
            this.ExtParts = new List<Ext>();
        }

        public O9CH(byte[] data) : base(data)
        {
            this.ExtParts = new List<Ext>();

            // UaCd needs two bytes; exactly two bytes yields no extensions.
            if (data.Length < 2)
            {
                throw new FormatException();
            }

            this.UaCd = ArrayUtil.ToUInt16(data, 0, 2, true);

            for (int i = 2; i < data.Length; i += data[i + 1])
            {
                if (data[i] == 0)
                {
                    break;
                }
                if (i + 1 >= data.Length)
                {
                    throw new FormatException();
                }

                var length = data[i + 1];

                // The length counts its own two-byte header, so a smaller value could not advance
                // i.
                if (length < 2)
                {
                    throw new FormatException();
                }
                if (i + length > data.Length)
                {
                    throw new FormatException();
                }

                switch (data[i])
                {
                    case 0x81:
                        // The payload follows the two header bytes; a length of 5 gives three
                        // payload bytes.
                        this.ExtParts.Add(new RejectInfoResponseExt(ArrayUtil.GetRange(data, i + 2, length - 2)));
                        break;

                    case 0x82:
                        this.ExtParts.Add(new RejectRegistResponseExt(ArrayUtil.GetRange(data, i + 2, length - 2)));
                        break;
                }
            }
        }

        public override byte[] ToBytes()
        {
            var list = new List<byte>();
            //UA-CD
            list.AddRange(BitConverter.GetBytes(this.UaCd).Reverse());

            foreach (var item in ExtParts)
            {
                list.AddRange(item.ToBytes());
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

        public List<Ext> ExtParts
        {
            get;
            private set;
        }

        public Ext ExtFirst
        {
            // Returns null when no extension was parsed or added.
            get { return this.ExtParts.FirstOrDefault(); }
        }

    }
}
