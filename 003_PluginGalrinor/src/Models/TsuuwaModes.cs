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
        // The names the app's screens use for the same call kinds.
        Private = Personal,
        TsuuwaModeKobebet = Personal,
        TelPersonal = Tel,
        SpecialPersonal = Tel,
        TsuuwaModePstn = Tel,
        Pro = Tel,
        Dual = Tel,
        Chat = Group,
        Multisite = Group,
        TsuuwaModeAll = Group,
        EmergencyGroup = Group,
        SpecifiedChannel = Channel,
        TsuuwaModeChannel = Channel,
        TsuuwaModeTalkChannel = Channel,
        MyChannel = ExtChannel,
        IMGCChannel = ExtChannel,
        ChannelForce = ExtChannel,
        OperatorPerson = Operator,
        TsuuwaModeOperator = Operator,
        DispatcherCall = Operator,
        TsuuwaModeOperatorAll = OperatorAll,
        TsuuwaModeShuhenAll = Around,
        Routes = Around,
        TsuuwaModeRandomCalling = Monitoring,
        // Call kinds the session server does not place.
        EmergencyAll = 100,
        Channel_Test = 101,
        PublicSafetyMobile = 102,
        PersonFake = 103,
        GroupFake = 104,
        DIRECT = 105,
        T_DIRECT_THREE = 106,
        handy = 107,
        // Call kinds of their own that the session server places as a personal or group call.
        DtmfPersonal = 108,
        DtmfGroup = 109,
        Simultaneous = 110,
    }
}
