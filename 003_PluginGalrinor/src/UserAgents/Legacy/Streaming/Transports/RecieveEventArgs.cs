/*
 * Event data wrapping received bytes; the array reference is stored as given, so its contents stay
 * mutable.
 */
using System;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports
{
    internal class RecieveEventArgs : EventArgs
    {
        public RecieveEventArgs(byte[] data)
        {
            this.Data = data;
        }

        public byte[] Data { get; private set; }
    }
}
