namespace Plugin.MLoca.Common
{
    /// <summary>
    /// GPS status sent as event 0x07 with each position. Error (0) is also what a state upload
    /// without a position sends.
    /// </summary>
    public enum LocationStatus : byte
    {
        Error = 0,
        GnssLagacy = 1,
        WifiLagacy = 2,
    }
}
