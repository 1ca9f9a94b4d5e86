// Stand-in for MAUI's Android DeviceInfo (missing from MAUI's net10.0 build, where the platform is
// "Unknown"): the device reads as an Android phone with the Android stand-in's Build values. The
// application sets it as MAUI's current DeviceInfo when it is created, as MAUI's Android build does.
using Android.OS;
using Microsoft.Maui.Devices;

namespace Microsoft.Maui
{
	sealed class AndroidDeviceInfo : IDeviceInfo
	{
		public string Model => Build.Model;
		public string Manufacturer => Build.Manufacturer;
		public string Name => Build.Model;
		public string VersionString => Build.VERSION.Release;
		public Version Version => Version.TryParse(Build.VERSION.Release, out var v) ? v : new Version(int.Parse(Build.VERSION.Release), 0);
		public DevicePlatform Platform => DevicePlatform.Android;
		public DeviceIdiom Idiom => DeviceIdiom.Phone;
		public DeviceType DeviceType => DeviceType.Physical;

		/// <summary>MAUI keeps its setter of the current DeviceInfo internal; its Android build sets it.</summary>
		internal static void SetCurrent() =>
			typeof(DeviceInfo).GetMethod("SetCurrent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
				.Invoke(null, new object[] { new AndroidDeviceInfo() });
	}
}
