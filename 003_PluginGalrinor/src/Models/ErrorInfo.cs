namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// エラー情報
    /// </summary>
    public class ErrorInfo
    {
        /// <summary>
        /// エラーコード
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string Message { get; set; }
    }
}
