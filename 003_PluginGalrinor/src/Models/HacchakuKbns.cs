namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// 発着区分
    /// </summary>
    public enum HacchakuKbns
    {
        /// <summary>
        /// 発信
        /// </summary>
        Hacsshin = 1,
        /// <summary>
        /// 着信
        /// </summary>
        Chakushin = 2,
        // The names the history screen uses (aliases).
        Outgoing = Hacsshin,
        Incoming = Chakushin,
    }
}
