namespace Plugin.Galrinor
{
    /// <summary>
    /// 利用者機能設定の結果
    /// </summary>
    public enum UpdateFunctionalSettingsResults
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
