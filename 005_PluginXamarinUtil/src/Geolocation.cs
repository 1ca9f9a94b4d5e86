/*
 * Reads positions from the Android LocationManager, fetched from the app context on every access.
 * GetLastKnownLocationAsync picks the newest cached fix of the enabled providers without waiting.
 * GetLocationAsync registers one listener with every enabled non-passive provider. It then waits
 * for the first fix, the timeout or cancellation, and always removes the listener again. Fixes are
 * converted with Location.FromAndroid.
 */
using Android.Locations;
using Android.OS;

namespace Plugin.XamarinUtil;

public enum GeolocationAccuracy
{
	Default = 0,
	Lowest = 1,
	Low = 2,
	Medium = 3,
	High = 4,
	Best = 5,
}

public class GeolocationRequest
{
	public GeolocationRequest()
	{
	}

	public GeolocationRequest(GeolocationAccuracy accuracy)
	{
		DesiredAccuracy = accuracy;
	}

	public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
	{
		DesiredAccuracy = accuracy;
		Timeout = timeout;
	}

	public GeolocationAccuracy DesiredAccuracy { get; set; } = GeolocationAccuracy.Default;

	public TimeSpan Timeout { get; set; }
}

/// <summary>
/// One-shot positions from the platform location manager.
/// </summary>
public static class Geolocation
{
	static LocationManager Manager => (LocationManager)Platform.AppContext.GetSystemService(Android.Content.Context.LocationService);

	public static bool IsAvailable => Manager != null;

	/// <summary>
	/// The passive provider only relays fixes that other providers get, so on its own it does not
	/// count as enabled.
	/// </summary>
	public static bool IsEnabled => Manager?.GetProviders(true).Any(p => p != LocationManager.PassiveProvider) == true;

	public static Task<Location> GetLastKnownLocationAsync()
	{
		// Includes the passive provider; with no cached fix at all the result is null.
		var best = Manager.GetProviders(true)
			.Select(p => Manager.GetLastKnownLocation(p))
			.Where(l => l != null)
			.OrderByDescending(l => l.Time)
			.FirstOrDefault();
		return Task.FromResult(best == null ? null : Location.FromAndroid(best));
	}

	public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, CancellationToken.None);

	/// <summary>
	/// Waits for the next fix of any enabled provider; null when the timeout passes first.
	/// </summary>
	public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
	{
		var manager = Manager;
		var listener = new SingleLocationListener();
		// A minimum time and distance of zero ask for updates as soon as possible. With no enabled
		// provider nothing completes Fix, and only the timeout or the token ends the wait.
		foreach (var provider in manager.GetProviders(true).Where(p => p != LocationManager.PassiveProvider))
			manager.RequestLocationUpdates(provider, 0, 0, listener);
		try
		{
			// A zero or negative timeout means waiting with no limit.
			var timeout = request.Timeout > TimeSpan.Zero ? request.Timeout : System.Threading.Timeout.InfiniteTimeSpan;
			var done = await Task.WhenAny(listener.Fix.Task, Task.Delay(timeout, cancelToken));
			// A cancelled token completes the delay task, so WhenAny returns it; this line turns
			// that into OperationCanceledException rather than a null result.
			cancelToken.ThrowIfCancellationRequested();
			return done == listener.Fix.Task ? Location.FromAndroid(listener.Fix.Task.Result) : null;
		}
		finally
		{
			// Runs on every exit path, so providers stop sending to the listener after a fix, a
			// timeout or cancellation.
			manager.RemoveUpdates(listener);
		}
	}

	class SingleLocationListener : Java.Lang.Object, ILocationListener
	{
		/// <summary>
		/// Continuations run asynchronously, so the awaiting code does not run inside the platform
		/// callback. TrySetResult keeps only the first fix and ignores later ones.
		/// </summary>
		internal TaskCompletionSource<Android.Locations.Location> Fix { get; } = new TaskCompletionSource<Android.Locations.Location>(TaskCreationOptions.RunContinuationsAsynchronously);

		public void OnLocationChanged(Android.Locations.Location location) => Fix.TrySetResult(location);
		public void OnProviderDisabled(string provider) { }
		public void OnProviderEnabled(string provider) { }
		public void OnStatusChanged(string provider, Availability status, Bundle extras) { }
	}
}
