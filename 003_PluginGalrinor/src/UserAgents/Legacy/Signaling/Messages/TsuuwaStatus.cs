/*
 * Call states numbered zero to three; zero means not connected.
 */
namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    public enum TsuuwaStatus
    {
        NotConnect = 0,
        Calling = 1,
        Connected = 2,
        Monitoring = 3
    }
}
