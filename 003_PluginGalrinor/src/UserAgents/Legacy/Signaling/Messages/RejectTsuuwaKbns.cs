namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    /// <summary>
    /// Values 0–7 and 9 match TsuuwaKbns numbers except 7, which here means All rather than PSTN.
    /// The pending variants are the base value + 128, e.g. Channel 6 → CompChannel 134; there is no
    /// pending Monitoring.
    /// </summary>
    public enum RejectTsuuwaKbns
    {
        /// <summary>
        /// 拒否：拝謁室
        /// </summary>
        Haishashitsu = 0,
        /// <summary>
        /// 拒否：個別
        /// </summary>
        Kobetsu = 1,
        /// <summary>
        /// 拒否：営業所
        /// </summary>
        Eigyousho = 2,
        /// <summary>
        /// 拒否：配車伝票
        /// </summary>
        HaishaDenpyo = 3,
        /// <summary>
        /// 拒否：最寄
        /// </summary>
        Moyori = 4,
        /// <summary>
        /// 拒否：拝謁室一斉
        /// </summary>
        HaishashitsuAll = 5,
        /// <summary>
        /// 拒否：チャンネル
        /// </summary>
        Channel = 6,
        /// <summary>
        /// 拒否：全員
        /// </summary>
        All = 7,
        /// <summary>
        /// 拒否：監視
        /// </summary>
        Monitoring = 9,
        /// <summary>
        /// 拒否(保留中)：拝謁室
        /// </summary>
        CompHaishashitsu = 128,
        /// <summary>
        /// 拒否(保留中)：個別
        /// </summary>
        CompKobetsu = 129,
        /// <summary>
        /// 拒否(保留中)：営業所
        /// </summary>
        CompEigyousho = 130,
        /// <summary>
        /// 拒否(保留中)：配車伝票
        /// </summary>
        CompHaishaDenpyo = 131,
        /// <summary>
        /// 拒否(保留中)：最寄
        /// </summary>
        CompMoyori = 132,
        /// <summary>
        /// 拒否(保留中)：拝謁室一斉
        /// </summary>
        CompHaishashitsuAll = 133,
        /// <summary>
        /// 拒否(保留中)：チャンネル
        /// </summary>
        CompChannel = 134,
        /// <summary>
        /// 拒否(保留中)：全員
        /// </summary>
        CompAll = 135,
        // The names the call-rejection screens use.
        Around = Moyori,
        MChannel = Channel,
        Group = 8,
        SendTo = 10,
        Radio = 11,
        RadioOtherwave = 12,
        OperatorDuring = CompHaishashitsu,
        OperatorWaiting = CompHaishashitsuAll,
        PersonalDuring = CompKobetsu,
        AroundDuring = CompMoyori,
        ChannelDuring = CompChannel,
        AllDuring = CompAll,
        GroupDuring = 136,
    }
}
