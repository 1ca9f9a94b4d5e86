/*
 * Accepts incoming and outgoing audio as discrete signals, with one method for each direction.
 */
using Plugin.Galrinor.Audio.Signals;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    internal interface IRecordingFileManager
    {
        void WriteInAudio(DiscreteSignal audioData);
        void WriteOutAudio(DiscreteSignal audioData);
    }
}
