/*
 * Group information request content with the same layout as O1AH: a two-byte UA code, then type,
 * length and value elements ending at a zero type byte. Type 0x01 fills GroupInfoRequest, type
 * 0x02 fills GroupRegistedInfo, and other types are skipped. ToBytes rebuilds the bytes from these
 * properties, so an outgoing message is composed by setting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// グループ情報取得要求通知信号データ
    /// </summary>
    internal class O1BH : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O1BH() : base(new byte[0])
        {
        }

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O1BH(byte[] data) : base(data)
        {
            // Fewer than two bytes cannot hold the UA code.
            if (data.Length < 2)
            {
                throw new FormatException();
            }
            UaCd = ArrayUtil.ToUInt16(data, 0, 2, true);
            var index = 2;
            byte addPos = 0;
            while (index < data.Length)
            {
                if (data[index] == 0) break;

                if (index + 1 >= data.Length)
                {
                    throw new FormatException();
                }
                // The length includes the two header bytes and must be at least 2, so the loop
                // always advances.
                addPos = data[index + 1];
                if (addPos < 2)
                {
                    throw new FormatException();
                }
                if (index + 2 > data.Length)
                {
                    throw new FormatException();
                }
                switch (data[index])
                {
                    case 0x01: //グループ情報要求
                        // A repeated element type replaces the earlier one; only the last is kept.
                        GroupInfoRequest = new GroupInfoRequestExt(ArrayUtil.GetRange(data, index + 2, addPos - 2));
                        break;

                    case 0x02: //グループ登録情報
                        GroupRegistedInfo = new GroupRegistedInfoExt(ArrayUtil.GetRange(data, index + 2, addPos - 2));
                        break;
                }
                index += addPos;
            }
        }

        #endregion
        public ushort UaCd { get; set; }

        /// <summary>
        /// グループ情報要求 要素
        /// </summary>
        public GroupInfoRequestExt GroupInfoRequest { get; set; }

        /// <summary>
        /// グループ登録情報 要素
        /// </summary>
        public GroupRegistedInfoExt GroupRegistedInfo { get; set; }

        /// <summary>
        /// The default constructor leaves both elements null, and the null checks omit them; the
        /// order written is request, then registration, then the terminating zero.
        /// </summary>
        public override byte[] ToBytes()
        {
            var retDatas = new List<byte>();

            var uaCd = BitConverter.GetBytes(UaCd).Reverse().ToArray();
            retDatas.AddRange(uaCd);

            if (GroupInfoRequest != null)
            {
                var groupInfoRequestBytes = GroupInfoRequest.ToBytes();
                retDatas.AddRange(groupInfoRequestBytes);
            }

            if (GroupRegistedInfo != null)
            {
                var groupRegistedInfoBytes = GroupRegistedInfo.ToBytes();
                retDatas.AddRange(groupRegistedInfoBytes);
            }
            retDatas.Add(0);

            return retDatas.ToArray();
        }
    }
}
