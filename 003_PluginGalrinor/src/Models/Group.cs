namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// グループ
    /// </summary>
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
