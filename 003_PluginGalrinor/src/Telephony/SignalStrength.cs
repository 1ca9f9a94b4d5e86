namespace Plugin.Galrinor.Telephony
{
    /// <summary>
    /// 信号強度情報
    /// </summary>
    public class SignalStrength
    {
        /// <summary>
        /// モバイルネットワークタイプ
        /// </summary>
        public string CellType { get; set; }

        /// <summary>
        /// 信号強度(dBm単位)
        /// </summary>
        public int? Dbm { get; set; }

        /// <summary>
        /// 信号強度(ASU単位)
        /// </summary>
        public int? AsuLevel { get; set; }
    }
}
