using System;
using Plugin.Galrinor.Audio.Signals;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// Audio played or recorded, and the same audio as it goes into the talk's recording file.
    /// </summary>
    internal class AudioEventArgs : EventArgs
    {
        public AudioEventArgs(DiscreteSignal audio, DiscreteSignal audioForRecordFile)
        {
            Audio = audio;
            AudioForRecordFile = audioForRecordFile;
        }

        public DiscreteSignal Audio { get; private set; }

        public DiscreteSignal AudioForRecordFile { get; private set; }
    }
}
