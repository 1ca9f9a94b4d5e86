using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// The voice activity detector changed between speaking and silent.
    /// </summary>
    internal class VadEventArgs : EventArgs
    {
        public VadEventArgs(bool speaking)
        {
            Speaking = speaking;
        }

        public bool Speaking { get; private set; }
    }
}
