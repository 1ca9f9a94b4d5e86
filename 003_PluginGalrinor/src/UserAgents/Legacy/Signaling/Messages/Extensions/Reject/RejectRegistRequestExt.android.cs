/*
 * Builds or reads a reject-info registration request extension that carries reject call
 * categories, one byte per category.
 */
using System.Collections.Generic;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions.Reject
{
    /// <summary>
    /// 拒否情報登録要求((RejectInfo-Regist-Request Ext))
    /// </summary>
    /// <remarks>
    /// 拒否通話区分情報をMOPサーバに登録する
    /// </remarks>
    internal class RejectRegistRequestExt : Ext
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public RejectRegistRequestExt() : base(0x02)
        {
            // An empty list serializes to an empty content array.
            this.TssuwaKbns = new List<RejectTsuuwaKbns>();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="content">コンテンツ</param>
        public RejectRegistRequestExt(byte[] content) : base(0x02)
        {
            this.TssuwaKbns = new List<RejectTsuuwaKbns>();
            if (content != null)
            {
                foreach (var t in content)
                {
                    // Every byte is cast to RejectTsuuwaKbns as it is, and null content gives an
                    // empty list.
                    this.TssuwaKbns.Add((RejectTsuuwaKbns)t);
                }
            }
        }

        /// <summary>
        /// コンテンツバイト列を取得する
        /// </summary>
        /// <returns>コンテンツバイト列</returns>
        protected override byte[] GetContentBytes()
        {
            var tsuuwaKbns = new List<byte>();
            foreach (var t in this.TssuwaKbns)
            {
                tsuuwaKbns.Add((byte)t);
            }
            // Unlike the response extension, the order is kept as added: 3, 1, 2 serializes as 3,
            // 1, 2, duplicates included.
            return tsuuwaKbns.ToArray();
        }

        /// <summary>通話区分</summary>
        public List<RejectTsuuwaKbns> TssuwaKbns { get; private set; }
    }
}
