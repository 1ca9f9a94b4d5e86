/*
 * Rejection information request content using the same element layout as O1BH. Unlike O1BH, it
 * keeps every recognised element in ExtParts in arrival order, so repeated types are all kept.
 * ToBytes writes the elements back in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions.Reject;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 拒否情報要求通知信号データ
    /// </summary>
    public class O1CH : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O1CH() : base(new byte[0])
        {
            ExtParts = new List<Ext>();
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O1CH(byte[] data) : base(data)
        {
            ExtParts = new List<Ext>();
            if (data.Length < 2)
            {
                throw new FormatException();
            }
            UaCd = ArrayUtil.ToUInt16(data, 0, 2, true);
            var index = 2;
            byte addPos = 0;
            while (index < data.Length)
            {
                // A zero type byte ends the list even if more bytes follow.
                if (data[index] == 0) break;

                if (index + 1 >= data.Length)
                {
                    throw new FormatException();
                }
                addPos = data[index + 1];
                if (addPos < 2)
                {
                    throw new FormatException();
                }
                if (index + 2 > data.Length)
                {
                    throw new FormatException();
                }
                // Types 0x01 and 0x02 each add an element object; other types are skipped by their
                // length.
                switch (data[index])
                {
                    case 0x01: //拒否情報要求
                        ExtParts.Add(new RejectInfoRequestExt(ArrayUtil.GetRange(data, index + 2, addPos - 2)));
                        break;

                    case 0x02: //拒否登録情報
                        ExtParts.Add(new RejectRegistRequestExt(ArrayUtil.GetRange(data, index + 2, addPos - 2)));
                        break;
                }
                index += addPos;
            }
        }
        #endregion
        public ushort UaCd { get; set; }

        public List<Ext> ExtParts { get; private set; }

        public Ext ExtFirst
        {
            // Null when no element was parsed or added.
            get { return ExtParts.FirstOrDefault(); }
        }

        /// <summary>
        /// Writes the UA code high byte first, each element's own bytes in list order, then the
        /// terminating zero.
        /// </summary>
        public override byte[] ToBytes()
        {
            var retDatas = new List<byte>();

            var uaCd = BitConverter.GetBytes(UaCd).Reverse().ToArray();
            retDatas.AddRange(uaCd);

            foreach (var ext in ExtParts)
            {
                var extBytes = ext.ToBytes();
                retDatas.AddRange(extBytes);
            }
            retDatas.Add(0);

            return retDatas.ToArray();
        }
    }
}
