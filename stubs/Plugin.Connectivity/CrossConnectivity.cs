// Stand-in for the Plugin.Connectivity package (not served): whether the handset has a network,
// read from the Android host's ConnectivityManager. Only the members the project calls.
using Android.Content;
using Android.Net;

namespace Plugin.Connectivity
{
	public static class CrossConnectivity
	{
		static ConnectivityManager Manager => Android.App.Application.Context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;

		public static bool IsSupported => Manager != null;

		public static Connectivity Current { get; } = new Connectivity();

		public class Connectivity
		{
			public bool IsConnected => Manager?.ActiveNetworkInfo?.IsConnected == true;
		}
	}
}
