using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// The microphone was turned on or off.
    /// </summary>
    internal class MicChangingEventArgs : EventArgs
    {
        public MicChangingEventArgs(bool micOn)
        {
            MicOn = micOn;
        }

        public bool MicOn { get; private set; }
    }
}
