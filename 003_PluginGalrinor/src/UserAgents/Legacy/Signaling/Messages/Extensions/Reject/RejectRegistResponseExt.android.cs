namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages.Extensions.Reject
{
    /// <summary>
    /// 拒否情報登録応答((RejectInfo-Regist-Response Ext))
    /// </summary>
    /// <remarks>
    /// 拒否通話区分情報登録結果をGGWクライアントに通知する
    /// </remarks>
    internal class RejectRegistResponseExt : Ext
    {
        /// <summary>
        /// 初期化
        /// </summary>
        public RejectRegistResponseExt() : base(0x82)
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="content">コンテンツ</param>
        public RejectRegistResponseExt(byte[] content) : base(0x82)
        {
            // Only the first byte is read and extra bytes are ignored; with null or empty content
            // Result stays at the enum default.
            if (content != null && content.Length > 0)
            {
                this.Result = (Ox9CStatusCds)(byte)content[0];
            }
        }

        /// <summary>
        /// コンテンツバイト列を取得する
        /// </summary>
        /// <returns>コンテンツバイト列</returns>
        protected override byte[] GetContentBytes()
        {
            // The content is always exactly one byte, the status code.
            return [(byte)this.Result];
        }

        /// <summary>ステータスコード</summary>
        public Ox9CStatusCds Result { get; set; }
    }
}
