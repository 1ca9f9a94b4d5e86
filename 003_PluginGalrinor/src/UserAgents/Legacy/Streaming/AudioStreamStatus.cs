/*
 * Audio stream run state; Stopped is zero, so it is the default.
 */
namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    internal enum AudioStreamStatus
    {
        Stopped,
        Started,
    }
}
