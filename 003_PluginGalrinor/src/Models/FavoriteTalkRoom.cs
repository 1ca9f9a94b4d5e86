using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions;

namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// お気に入り情報
    /// </summary>
    public class FavoriteTalkRoom
    {
        /// <summary>
        /// お気に入りID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 表示順
        /// </summary>
        public int OrderNo { get; set; }

        /// <summary>
        /// モード明細区分
        /// </summary>
        public TsuuwaModes Mode { get; set; }

        /// <summary>
        /// 発信先識別子
        /// </summary>
        public string No { get; set; }

        /// <summary>
        /// ユーザーエージェント識別子
        /// </summary>
        public string UserAgentId { get; set; }

        /// <summary>
        /// 主言表示ラベル
        /// </summary>
        public string MainInfo { get; set; }

        /// <summary>
        /// 補助表示ラベル
        /// </summary>
        public string SubInfo { get; set; }

        /// <summary>
        /// 補助表示ラベル存在フラグ
        /// </summary>
        public bool ExistSub { get; set; }
    }
}
