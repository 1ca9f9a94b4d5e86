/*
 * Wraps one message object as event data for handlers of a missed-call event.
 */
using System;

using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling
{
	internal class MissedCallEventArgs : EventArgs
	{
        public MissedCallEventArgs(O95H_v2_E message)
		{
			Message = message;
		}

        /// <summary>
        /// Set only by the constructor; a null message is not rejected.
        /// </summary>
        public O95H_v2_E Message { get; private set; }
    }
}
