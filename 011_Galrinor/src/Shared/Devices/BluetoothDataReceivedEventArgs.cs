/*
 * Wraps received bytes for event handlers, keeping the caller's array reference rather than a
 * copy.
 */
using System;

namespace Galrinor.Shared.Devices
{
    public class BluetoothDataReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public BluetoothDataReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
