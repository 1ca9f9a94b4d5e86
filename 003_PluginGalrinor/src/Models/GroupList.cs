namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// グループ一覧
    /// </summary>
    public class GroupList
    {
        /// <summary>
        /// グループ
        /// </summary>
        public Group[] Groups { get; set; }

        /// <summary>
        /// 参加可能最大グループ数
        /// </summary>
        public int MaxJoinGroupCount { get; set; }

        /// <summary>
        /// グループ参加可能最大チャンネル数
        /// </summary>
        public int MaxJoinChannelCount { get; set; }
        /// <summary>
        /// グループ発呼時の利用可能なグループコード最大値(匿名通話のグループ発呼で使われているコード)
        /// </summary>
        public int MaxAvailableGroupCd { get; set; }

        /// <summary>グループ情報</summary>
        public class Group
        {
            /// <summary>
            /// グループコード
            /// </summary>
            public string Cd { get; set; }

            /// <summary>
            /// グループ名
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// メンバーリスト
            /// </summary>
            public Member[] Members { get; set; }
        }

        /// <summary>メンバー設定情報</summary>
        public class Member
        {
            /// <summary>
            /// メンバーコード
            /// </summary>
            public string Cd { get; set; }
        }
    }
}
