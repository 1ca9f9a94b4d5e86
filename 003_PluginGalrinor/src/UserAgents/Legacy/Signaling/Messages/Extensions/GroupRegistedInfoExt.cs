/*
 * Uses the same layout as GroupInfoExt under type 0x02, which O9BH decodes into GroupRegistedInfo:
 * a MainChannelGroupCd byte, a count byte and the group IDs. Unlike GroupInfoExt, GroupIDs has a
 * public setter, so callers may replace the list, but it must not be null when GetContentBytes
 * reads its Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions
{
    /// <summary>
    /// 通話時に必要な情報を具備した拡張
    /// </summary>
    class GroupRegistedInfoExt : Ext
    {
        public GroupRegistedInfoExt()
            : base(0x02)
        {
            this.GroupIDs = new List<byte>();
        }

        public GroupRegistedInfoExt(byte[] content)
            : base(0x02)
        {
            this.MainChannelGroupCd = content[0];

            byte groupCount = content[1];

            if (groupCount == 0)
            {
                this.GroupIDs = new List<byte>();
            }
            else
            {
                // The list is pre-sized with zeros and filled by index, so the content needs at
                // least 2 + groupCount bytes.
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

            buff.Add(this.MainChannelGroupCd);
            // Example: MainChannelGroupCd 1 with IDs [4, 9] serializes as 01 02 04 09.
            buff.Add((byte)this.GroupIDs.Count);
            buff.AddRange(this.GroupIDs.ToArray());

            return buff.ToArray();
        }

        /// <summary>
        /// 受信側宛での他chのグループCD
        /// </summary>
        public byte MainChannelGroupCd
        {
            get;
            set;
        }

        /// <summary>
        /// 通知対象のグループCD
        /// </summary>
        public List<byte> GroupIDs
        {
            get;
            set;
        }
    }
}
