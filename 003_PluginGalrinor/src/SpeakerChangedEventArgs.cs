using System;

namespace Plugin.Galrinor
{
    /// <summary>
    /// Who speaks now: a user-agent code, or empty when nobody speaks.
    /// </summary>
    public class SpeakerChangedEventArgs : EventArgs
    {
        public SpeakerChangedEventArgs(string no)
        {
            No = no;
        }

        public string No { get; private set; }
    }
}
