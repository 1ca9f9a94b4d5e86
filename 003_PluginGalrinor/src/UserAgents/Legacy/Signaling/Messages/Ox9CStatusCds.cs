/*
 * Status code for a message reply: zero is success and one is failure.
 */
namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages
{
    public enum Ox9CStatusCds
    {
        Success = 0,
        Failed = 1,
    }
}
