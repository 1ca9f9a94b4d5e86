/*
 * Carries one received McMessage to event handlers, set through the constructor; handlers can read
 * it but not replace it.
 */
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using Plugin.XamarinUtil.Logging;
using Plugin.XamarinUtil.Core.Extensions.Logging;
using System;
using System.Net.Sockets;
using System.Collections.Concurrent;

namespace Plugin.Galrinor.UserAgents.Legacy.Signaling.Transports
{
    #region RecieveEventArgs

    
    public class RecieveEventArgs : EventArgs
    {
        public RecieveEventArgs(McMessage message)
        {
            // The message is stored as given, with no null check.
            Message = message;
        }

        public McMessage Message { get; private set; }

    }
    #endregion
}
