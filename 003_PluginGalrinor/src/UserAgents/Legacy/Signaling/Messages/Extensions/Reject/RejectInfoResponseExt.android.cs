/*
 * Encodes and decodes a reject-info response extension whose content is a list of reject call
 * categories, one byte each.
 */
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions.Reject
{
    /// <summary>
    /// 拒否情報応答((RejectInfo-Response Ext))
    /// </summary>
    /// <remarks>
    /// 拝受拒否情報応答からグループ発呼時の拒否通話区分リストを取得する
    /// </remarks>
    internal class RejectInfoResponseExt : Ext
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public RejectInfoResponseExt() : base(0x81)
        {
            // The list starts empty, so GetContentBytes returns an empty array until values are
            // added.
            this.TssuwaKbns = new List<RejectTsuuwaKbns>();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="content">コンテンツ</param>
        public RejectInfoResponseExt(byte[] content) : base(0x81)
        {
            this.TssuwaKbns = new List<RejectTsuuwaKbns>();
            if (content != null)
            {
                // Each content byte becomes one RejectTsuuwaKbns value, and null content leaves
                // the list empty.
                foreach (var t in content)
                {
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
            // The output is sorted in ascending order, so categories added as 3, 1, 2 serialize as
            // 1, 2, 3, with duplicates kept.
            return tsuuwaKbns.OrderBy(x => x).ToArray();
        }

        /// <summary>通話区分</summary>
        public List<RejectTsuuwaKbns> TssuwaKbns { get; private set; }
    }
}
