/*
 * Classifies a device as unknown by default, physical hardware or a virtual device.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Nfc;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Java.Util;

namespace Plugin.XamarinUtil;

public enum DeviceType
{
	Unknown = 0,
	Physical,
	Virtual,
}
