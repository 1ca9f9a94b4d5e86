// Stand-in for Android.Bluetooth of the Android host: the adapter's paired devices and their RFCOMM
// (serial port profile) sockets. A paired device's serial line is a stream the host (or a test) gives
// it; a socket to a device without one fails to connect, as one out of range does.
using System.Collections.Generic;

namespace Android.Bluetooth
{
	public class BluetoothAdapter : Java.Lang.Object
	{
		public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

		public bool IsEnabled { get; set; } = true;

		/// <summary>The paired devices; the host adds them.</summary>
		public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();
	}

	public class BluetoothDevice : Java.Lang.Object
	{
		public BluetoothDevice(string name, string address) { Name = name; Address = address; }

		public string Name { get; }
		public string Address { get; }

		/// <summary>The device's serial line; null while it cannot be reached.</summary>
		public System.IO.Stream Link { get; set; }

		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
	}

	public class BluetoothSocket : Java.Lang.Object
	{
		readonly BluetoothDevice device;

		public BluetoothSocket(BluetoothDevice device) { this.device = device; }

		public bool IsConnected { get; private set; }
		public System.IO.Stream InputStream => IsConnected ? device.Link : null;

		public void Connect()
		{
			if (device.Link == null)
				throw new Java.IO.IOException("read failed, socket might closed or timeout");
			IsConnected = true;
		}

		public void Close() { IsConnected = false; }
	}
}

namespace Java.Util
{
	public sealed class UUID : Java.Lang.Object
	{
		readonly System.Guid value;
		UUID(System.Guid value) { this.value = value; }
		public static UUID FromString(string name) => new UUID(System.Guid.Parse(name));
		public override string ToString() => value.ToString();
	}
}
