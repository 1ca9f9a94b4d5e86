/*
 * Event data carrying one O95H_v2_E message, assigned once in the constructor; a null argument is
 * stored without any check.
 */
using System;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
    internal class TalkAcceptingEventArgs : EventArgs
    {
        public TalkAcceptingEventArgs(O95H_v2_E message)
        {
            this.Message = message;
        }

        public O95H_v2_E Message { get; private set; }
    }
}
