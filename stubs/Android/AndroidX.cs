// Stand-in for the AndroidX and Material libraries of the Android host (AppCompatActivity,
// FragmentActivity, ActivityCompat, NotificationCompat, FileProvider, FloatingActionButton): only
// the members the app head calls, on top of the Android.App stand-in.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		/// <summary>No dialog: the activity hears each permission's state as the host left it (ContextCompat).</summary>
		public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode) =>
			activity.RequestPermissions(permissions, requestCode);
	}

	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification notification = new Notification();

			public Builder(Context context) { }
			public Builder(Context context, string channelId) { }

			public Builder SetContentTitle(string title) => this;
			public Builder SetContentText(string text) => this;
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetContentIntent(PendingIntent intent) => this;
			public Builder SetOngoing(bool ongoing) => this;
			public Builder SetAutoCancel(bool autoCancel) => this;
			public Notification Build() => notification;
		}
	}
}

namespace AndroidX.Core.Content
{
	/// <summary>Content URIs for the app's files: content://&lt;authority&gt;/&lt;path&gt;.</summary>
	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
			Android.Net.Uri.Parse("content://" + authority + "/" + file.AbsolutePath.TrimStart('/'));
	}
}

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : AndroidX.Activity.ComponentActivity
	{
	}
}

namespace AndroidX.Activity
{
	public class ComponentActivity : Android.App.Activity
	{
	}
}

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
	}
}

namespace AndroidX.Lifecycle
{
	class NamespaceAnchor { }
}

namespace Google.Android.Material.FloatingActionButton
{
	public class FloatingActionButton : global::Android.Widget.ImageButton
	{
		public FloatingActionButton(Context context) : base(context) { }
	}
}
