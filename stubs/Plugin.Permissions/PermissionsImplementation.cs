// Stand-in for the Plugin.Permissions package: the activity hands it each permission result (granted
// unless the Android stand-in says the permission is revoked), which nothing asks it for again.
using Android.Content.PM;

namespace Plugin.Permissions
{
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
	}
}
