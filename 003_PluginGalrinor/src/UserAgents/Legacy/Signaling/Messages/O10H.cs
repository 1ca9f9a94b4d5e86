namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// 送受信確認信号
    /// </summary>
    internal class O10H : McMessageContent
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ - 指定データで初期化します。
        /// </summary>
        public O10H(byte[] data)
            : base(data)
        {
        }

        /// <summary>
        /// コンストラクタ - 初期値で初期化します。
        /// </summary>
        public O10H()
            : base(new byte[0])
        {
        }

        #endregion
    }
}
