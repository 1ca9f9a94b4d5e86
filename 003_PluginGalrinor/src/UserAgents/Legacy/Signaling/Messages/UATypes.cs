/*
 * User agent kinds: mobile (zero) or operation center (one).
 */
namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    public enum UATypes
    {
        Mobile = 0,
        OpCenter = 1
    }
}
