/*
 * Delivers continuous positions from Android's location manager to C# events. StartListeningAsync
 * registers one ContinuousListener for every enabled provider except the passive one. The listener
 * drops fixes that are too coarse or not better than the last one passed on, and raises
 * LocationChanged for the rest. It raises LocationError once its last provider is disabled.
 * StopListeningAsync unregisters the listener, and IsListening only tells whether one is
 * registered. Both methods finish synchronously and return a completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Android.OS;
using Plugin.MLoca;

namespace Plugin.XamarinUtil.Geo
{
    /// <summary>
    /// How to listen. Android's location manager takes only the minimum time and distance; the
    /// other values are kept as given.
    /// </summary>
    public class ListenerSettings
    {
        public ActivityType ActivityType { get; set; }
        public bool AllowBackgroundUpdates { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public double? DeferralDistanceMeters { get; set; }
        public TimeSpan? DeferralTime { get; set; }
        public bool ListenForSignificantChanges { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
    }

    public class LocationEventArgs : EventArgs
    {
        public LocationEventArgs(XamarinUtil.Location location)
        {
            Location = location;
        }

        public XamarinUtil.Location Location { get; private set; }
    }

    public class LocationErrorEventArgs : EventArgs
    {
        public LocationErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; private set; }
    }

    /// <summary>
    /// Continuous positions from the platform location manager, from every enabled provider
    /// except the passive one. A fix is reported only when it is better than the last one
    /// reported, and no worse than DesiredAccuracy metres.
    /// </summary>
    public class Geolocator
    {
        private LocationManager _manager;
        private ContinuousListener _listener;

        public event EventHandler<LocationEventArgs> LocationChanged;
        public event EventHandler<LocationErrorEventArgs> LocationError;

        /// <summary>
        /// Largest accepted accuracy radius in metres. With the default of 100, a fix reporting 150
        /// is dropped, and a fix without an accuracy value always passes this check.
        /// </summary>
        public double DesiredAccuracy { get; set; } = 100;

        public bool IsListening => _listener != null;

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            // A second start while listening returns false and keeps the first registration with
            // its time and distance.
            if (IsListening)
                return Task.FromResult(false);

            _manager = (LocationManager)Platform.AppContext.GetSystemService(Context.LocationService);
            // GetProviders(true) lists only enabled providers. If none remain after the passive
            // one is removed, false is returned, nothing is registered and IsListening stays
            // false.
            var providers = _manager.GetProviders(true).Where(p => p != LocationManager.PassiveProvider).ToList();
            if (providers.Count == 0)
                return Task.FromResult(false);

            _listener = new ContinuousListener(this, providers);
            foreach (var provider in providers)
                _manager.RequestLocationUpdates(provider, (long)minimumTime.TotalMilliseconds, (float)minimumDistance, _listener);
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            // Stopping while not listening does nothing and still returns true. One RemoveUpdates
            // call takes the listener off every provider.
            if (_listener != null)
            {
                _manager.RemoveUpdates(_listener);
                _listener = null;
            }
            return Task.FromResult(true);
        }

        private class ContinuousListener : Java.Lang.Object, ILocationListener
        {
            private readonly Geolocator _owner;
            /// <summary>
            /// Holds the providers still enabled. The set is also the lock that guards _last,
            /// because callbacks for several providers reach this one object.
            /// </summary>
            private readonly HashSet<string> _activeProviders;
            private Android.Locations.Location _last;

            public ContinuousListener(Geolocator owner, IEnumerable<string> providers)
            {
                _owner = owner;
                _activeProviders = new HashSet<string>(providers);
            }

            public void OnLocationChanged(Android.Locations.Location location)
            {
                // Accuracy is only checked when the fix carries a value.
                if (location.HasAccuracy && location.Accuracy > _owner.DesiredAccuracy)
                    return;

                lock (_activeProviders)
                {
                    // The comparison and the assignment share one lock, so two callbacks cannot
                    // both pass against the same _last.
                    if (!location.IsBetterLocation(_last))
                        return;
                    _last = location;
                }
                // The event is raised outside the lock, so a slow handler does not hold up other
                // callbacks.
                _owner.LocationChanged?.Invoke(_owner, new LocationEventArgs(location.ToLocation()));
            }

            public void OnProviderDisabled(string provider)
            {
                // With every provider gone no position can come any more.
                bool none;
                lock (_activeProviders)
                {
                    _activeProviders.Remove(provider);
                    // The emptiness is decided under the lock and the error is raised outside it,
                    // once the last provider in the set is removed.
                    none = _activeProviders.Count == 0;
                }
                if (none)
                    _owner.LocationError?.Invoke(_owner, new LocationErrorEventArgs(GeolocationError.PositionUnavailable));
            }

            public void OnProviderEnabled(string provider)
            {
                // A re-enabled provider counts again, so disabling another provider later does not
                // raise the error while this one remains.
                lock (_activeProviders)
                    _activeProviders.Add(provider);
            }

            public void OnStatusChanged(string provider, Availability status, Bundle extras)
            {
            }
        }
    }
}
