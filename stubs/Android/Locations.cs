// Stand-in for Android.Locations of the Android host. The "gps" provider reports the position it
// is given: ANDROID_LOCATION ("lat,lon") at start, then each SetTestProviderLocation call (the
// host's input). A listener gets a fix of it on its looper a second after its request and again
// every minimum time (at least a second), as the provider fixes. There is no geocoder service on
// this host.
using System.Globalization;
using Android.OS;

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }
		public string Provider { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public bool HasAltitude { get; set; }
		public double Altitude { get; set; }
		public bool HasAccuracy { get; set; }
		public float Accuracy { get; set; }
		public bool HasSpeed { get; set; }
		public float Speed { get; set; }
		public bool HasBearing { get; set; }
		public float Bearing { get; set; }
		/// <summary>Milliseconds since the Unix epoch.</summary>
		public long Time { get; set; }

		/// <summary>The same position, fixed now.</summary>
		internal Location FixedNow()
		{
			var fix = (Location)MemberwiseClone();
			fix.Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			return fix;
		}
	}

	public enum Availability
	{
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, Availability status, Bundle extras);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string PassiveProvider = "passive";

		readonly object sync = new object();
		readonly List<(string provider, ILocationListener listener, Timer timer)> listeners = new List<(string, ILocationListener, Timer)>();
		Location last;

		public LocationManager()
		{
			var parts = System.Environment.GetEnvironmentVariable("ANDROID_LOCATION")?.Split(',');
			if (parts?.Length >= 2
				&& double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
				&& double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
			{
				last = new Location(GpsProvider) { Latitude = lat, Longitude = lon, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
			}
		}

		public IList<string> GetProviders(bool enabledOnly) => new List<string> { GpsProvider, PassiveProvider };

		public Location GetLastKnownLocation(string provider) { lock (sync) return last; }

		/// <summary>
		/// The provider's fix goes to the listener on the caller's looper (the main one when it has
		/// none), a second after the request and again every minimum time (at least a second).
		/// </summary>
		public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
		{
			var handler = new Handler();
			var timer = new Timer(_ =>
			{
				Location fix;
				lock (sync) fix = last?.FixedNow();
				if (fix != null)
					handler.Post(() => { if (Listening(listener)) listener.OnLocationChanged(fix); });
			}, null, 1000, Math.Max(1000, minTimeMs));
			lock (sync) listeners.Add((provider, listener, timer));
		}

		bool Listening(ILocationListener listener) { lock (sync) return listeners.Exists(l => l.listener == listener); }

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (sync)
			{
				foreach (var l in listeners.FindAll(l => l.listener == listener))
					l.timer.Dispose();
				listeners.RemoveAll(l => l.listener == listener);
			}
		}

		/// <summary>Reports a position as the provider's fix and hands it to every listener.</summary>
		public void SetTestProviderLocation(string provider, Location location)
		{
			(string provider, ILocationListener listener, Timer timer)[] list;
			lock (sync) { last = location; list = listeners.ToArray(); }
			foreach (var l in list)
				l.listener.OnLocationChanged(location);
		}
	}

	public class Address : Java.Lang.Object
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string AdminArea { get; set; }
		public string CountryCode { get; set; }
		public string CountryName { get; set; }
		public string FeatureName { get; set; }
		public string Locality { get; set; }
		public string PostalCode { get; set; }
		public string SubAdminArea { get; set; }
		public string SubLocality { get; set; }
		public string SubThoroughfare { get; set; }
		public string Thoroughfare { get; set; }
	}

	/// <summary>No geocoder service runs on this host: every look-up finds no address.</summary>
	public class Geocoder : Java.Lang.Object
	{
		public Geocoder(Android.Content.Context context) { }
		public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
			Task.FromResult<IList<Address>>(new List<Address>());
	}
}
