// Stand-in for the signal-strength side of Android.Telephony on the Android host (and the
// permission check the listener makes): no strength is known, so a listener registered for it
// hears none. Every permission counts as granted at
// install unless the host revokes it.
namespace Android.Telephony
{
	[Flags]
	public enum PhoneStateListenerFlags
	{
		DataConnectionState = 0x40,
		SignalStrengths = 0x100,
	}

	public class SignalStrength : Java.Lang.Object
	{
		/// <summary>0 (none) to 4 (great).</summary>
		public int Level { get; set; }
	}

	public partial class PhoneStateListener : Java.Lang.Object
	{
		public virtual void OnSignalStrengthsChanged(SignalStrength signalStrength) { }
	}

	public partial class CellSignalStrength
	{
		public int AsuLevel { get; set; }
	}

	public partial class TelephonyManager
	{
		/// <summary>No signal strength is known here, so a listener hears none.</summary>
		public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events) { }
	}
}

namespace Android
{
	public static partial class Manifest
	{
		public static partial class Permission
		{
			public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
			public const string Camera = "android.permission.CAMERA";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
		}
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		/// <summary>The permissions the host has revoked from the app.</summary>
		public static readonly HashSet<string> RevokedPermissions = new HashSet<string>();

		public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
		{
			lock (RevokedPermissions)
				return RevokedPermissions.Contains(permission) ? Android.Content.PM.Permission.Denied : Android.Content.PM.Permission.Granted;
		}
	}
}
