// Stand-in for the Plugin.Permissions package: the activity hands it each permission result, and it
// keeps the last answer per permission (granted unless the Android stand-in says the permission is
// revoked, which is what the activity receives).
using Android.Content.PM;

namespace Plugin.Permissions
{
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		/// <summary>The last answer for each permission (Android name) the app was given.</summary>
		public Dictionary<string, Permission> Results { get; } = new Dictionary<string, Permission>();

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			lock (Results)
				for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
					Results[permissions[i]] = grantResults[i];
		}
	}
}
