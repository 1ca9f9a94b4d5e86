// Stand-in for the PTT accessory (the SoundFit Alpha), a device outside the handset: a Bluetooth
// device paired with the handset's adapter when a host first works its button, which sends each
// change of the button on its serial line (RFCOMM): '1' pressed, '0' released.
using System.IO.Pipes;

namespace Android.Bluetooth
{
	public static class PttAccessory
	{
		public const string Name = "SoundFit Alpha";

		static AnonymousPipeServerStream line;

		/// <summary>The button pressed (true) or released (false).</summary>
		public static void Button(bool pressed)
		{
			lock (typeof(PttAccessory))
			{
				if (line == null)
				{
					line = new AnonymousPipeServerStream(PipeDirection.Out);
					var device = new BluetoothDevice(Name, "00:00:00:00:00:01") { Link = new AnonymousPipeClientStream(PipeDirection.In, line.ClientSafePipeHandle) };
					lock (BluetoothAdapter.DefaultAdapter.BondedDevices)
						BluetoothAdapter.DefaultAdapter.BondedDevices.Add(device);
				}
				line.WriteByte((byte)(pressed ? '1' : '0'));
				line.Flush();
			}
		}
	}
}
