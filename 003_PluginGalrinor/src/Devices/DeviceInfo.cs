/*
 * Gives a device name built from the Android manufacturer and model, and an IP address: the first
 * address the local host name resolves to, or empty if it resolves to none.
 */
using System.Net;
using Android.OS;

namespace Plugin.Galrinor.Devices;

public class DeviceInfo
{
	public string GetIpAddress()
	{
		return PlatformGetIpAddress();
	}

	public string DeviceName => PlatformDeviceName;

	public string PlatformGetIpAddress()
	{
		IPAddress[] hostAddresses = Dns.GetHostAddresses(Dns.GetHostName());
		for (int i = 0; i < hostAddresses.Length; i++)
		{
			return hostAddresses[i].ToString();
		}
		return string.Empty;
	}

	public string PlatformDeviceName => Build.Manufacturer + " " + Build.Model;
}
