namespace Plugin.Galrinor.Models
{
    /// <summary>
    /// 通話モード
    /// </summary>
    public enum TsuuwaModes
    {
        /// <summary>
        /// Numbers are explicit and run from 0 to 9, so keep them as they are.
        /// </summary>
        Personal = 0,
        Tel = 1,
        Eighousho = 2,
        Operator = 3,
        Group = 4,
        Channel = 5,
        ExtChannel = 6,
        OperatorAll = 7,
        Around = 8,
        Monitoring = 9,
        /// <summary>
        /// The name the app's pages use for Personal.
        /// </summary>
        Individual = Personal,
    }
}
