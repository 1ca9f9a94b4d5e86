namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// グループ設定情報
    /// </summary>
    public class GroupSettingInfo
    {
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="main">メイングループ</param>
        /// <param name="subs">送話コンソールグループ</param>
        public GroupSettingInfo(Group main, Group[] subs)
        {
            // Both groups are stored as given; subs may be null or empty.
            this.Main = main;
            this.Subs = subs;
        }

        /// <summary>
        /// メイングループ
        /// </summary>
        public Group Main { get; private set; }

        /// <summary>
        /// 送話コンソールグループ
        /// </summary>
        public Group[] Subs { get; private set; }
    }
}
