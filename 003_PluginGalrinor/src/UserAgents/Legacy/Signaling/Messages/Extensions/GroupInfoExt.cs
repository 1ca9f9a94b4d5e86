/*
 * Parses and builds the extension payload that O9BH decodes under type 0x03. The layout is one
 * MaxChannelCount byte, one count byte, then that many one-byte group IDs. The byte[] constructor
 * decodes this layout and GetContentBytes writes it back in the same order, so a round trip keeps
 * the list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions
{
    /// <summary>
    /// グループ宛同報通信用附加情報拡張
    /// </summary>
    class GroupInfoExt : Ext
    {
        public GroupInfoExt() : base(0x03)
        {
            this.GroupIDs = new List<byte>();
        }

        public GroupInfoExt(byte[] content)
            : base(0x03)
        {
            this.MaxChannelCount = content[0];

            byte groupCount = content[1];

            // A zero count gives an empty list. Otherwise the list is pre-sized with zeros and
            // filled by index from content[2] onward, so the content must hold at least 2 + count
            // bytes or the array read throws.
            if (groupCount == 0)
            {
                this.GroupIDs = new List<byte>();
            }
            else
            {
                this.GroupIDs = new List<byte>(new byte[groupCount]);
                for (int i = 0; i < groupCount; i++)
                {
                    this.GroupIDs[i] = content[2 + i];
                }
            }
        }

        protected override byte[] GetContentBytes()
        {
            var buff = new List<byte>();

            buff.Add(this.MaxChannelCount);
            // The count is written as a single byte, so the written count matches the list only
            // while it holds at most 255 IDs.
            buff.Add((byte)this.GroupIDs.Count);
            buff.AddRange(this.GroupIDs.ToArray());

            return buff.ToArray();
        }

        public byte MaxChannelCount
        {
            get;
            set;
        }

        public List<byte> GroupIDs
        {
            get;
            private set;
        }
    }
}
