namespace Plugin.Galrinor
{
    /// <summary>
    /// アプリ情報更新の結果
    /// </summary>
    public enum UpdateAppInfoResults
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success,

        /// <summary>
        /// サーバ問題
        /// </summary>
        ServerError,
    }
}
