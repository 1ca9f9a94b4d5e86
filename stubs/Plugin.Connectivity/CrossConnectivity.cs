// Stand-in for the Plugin.Connectivity package (not served): whether the Android host's active
// network is connected, read from its ConnectivityManager.
using Android.Content;
using Android.Net;

namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		static readonly Lazy<ConnectivityImplementation> implementation = new Lazy<ConnectivityImplementation>(() => new ConnectivityImplementation());

		/// <summary>The host always has a ConnectivityManager.</summary>
		public static bool IsSupported => true;

		public static ConnectivityImplementation Current => implementation.Value;
	}

	public class ConnectivityImplementation
	{
		/// <summary>True while the host's active network is connected.</summary>
		public bool IsConnected =>
			(Android.App.Application.Context.GetSystemService(Context.ConnectivityService) as ConnectivityManager)?.ActiveNetworkInfo?.IsConnected == true;
	}
}
