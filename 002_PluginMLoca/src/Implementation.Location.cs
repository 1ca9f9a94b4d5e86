using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.XamarinUtil;

namespace Plugin.MLoca
{
    internal static class LocationExtensions
    {
        /// <summary>
        /// 120000 ms. Android fix times are epoch milliseconds, so they can be compared directly.
        /// </summary>
        private static int TwoMinutes = 1000 * 60 * 2;

        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// An Android address carries no fix time, so Timestamp is the moment of conversion.
        /// </summary>
        internal static Location ToLocation(this Android.Locations.Address address)
        {
            return new Location()
            {
                Latitude = address.Latitude,
                Longitude = address.Longitude,
                Timestamp = DateTimeOffset.UtcNow
            };
        }

        internal static IEnumerable<Location> ToLocations(this IEnumerable<Android.Locations.Address> addresses)
        {
            // Null input gives null, not an empty sequence. The conversion runs lazily when
            // enumerated.
            if (addresses == null) return null;
            return addresses.Select(a => ToLocation(a));
        }

        /// <summary>
        /// An optional reading becomes null when its Has* flag is false, so a missing value is
        /// never read as 0.
        /// </summary>
        internal static Location ToLocation(this Android.Locations.Location location)
        {
            var loc = new Location
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Altitude = location.HasAltitude ? (double?)location.Altitude : null,
                Timestamp = location.GetTimestamp().ToUniversalTime()
            };

            double? gPSAccuracy = location.HasAccuracy ? (double?)location.Accuracy : null;
            loc.Accuracy = (gPSAccuracy.HasValue ? new double?((double)gPSAccuracy.GetValueOrDefault()) : null);
            double? gPSSpeed = location.HasSpeed ? (double?)location.Speed : null;
            loc.Speed = (gPSSpeed.HasValue ? new double?((double)gPSSpeed.GetValueOrDefault()) : null);
            double? bearing = location.HasBearing ? (double?)location.Bearing : null;
            loc.Course = (bearing.HasValue ? new double?((double)bearing.GetValueOrDefault()) : null);
            return loc;
        }

        /// <summary>
        /// Location.Time is epoch milliseconds in UTC. A value outside the DateTime range falls
        /// back to the epoch instead of throwing.
        /// </summary>
        internal static System.DateTimeOffset GetTimestamp(this Android.Locations.Location location)
        {
            try
            {
                return new DateTimeOffset(epoch.AddMilliseconds(location.Time));
            }
            catch (Exception)
            {
                return new DateTimeOffset(epoch);
            }
        }

        /// <summary>
        /// A fix more than two minutes newer always wins, and one more than two minutes older never
        /// wins. Between those, it wins if more accurate, or newer and not less accurate, or newer,
        /// from the same provider and at most 200 m worse.
        /// </summary>
        internal static bool IsBetterLocation(this Android.Locations.Location location, Android.Locations.Location bestLocation)
        {
            if (bestLocation == null)
            {
                // A new location is always better than no location
                return true;
            }
            // Check whether the new location fix is newer or older
            long timeDelta = location.Time - bestLocation.Time;
            // The limits are strict. A delta of 150000 ms counts as significantly newer, but
            // exactly 120000 ms does not.
            bool isSignificantlyNewer = timeDelta > TwoMinutes;
            bool isSignificantlyOlder = timeDelta < -TwoMinutes;
            bool isNewer = timeDelta > 0;
            // If it's been more than two minutes since the current location, use the new location
            // because the user has likely moved
            if (isSignificantlyNewer)
            {
                return true;
            }
            else if (isSignificantlyOlder)
            {
                // If the new location is more than two minutes older, it must be worse
                return false;
            }
            // Check whether the new location fix is more or less accurate
            var accuracyDelta = (int)(location.Accuracy - bestLocation.Accuracy);
            // Accuracy is a radius in meters, so lower is better. The delta is cut toward zero, so
            // 5.0 against 5.7 gives 0: neither more nor less accurate.
            bool isLessAccurate = accuracyDelta > 0;
            bool isMoreAccurate = accuracyDelta < 0;
            bool isSignificantlyLessAccurate = accuracyDelta > 200;
            // Check if the old and new location are from the same provider
            bool isFromSameProvider = IsSameProvider(location.Provider, bestLocation.Provider);
            // Determine location quality using a combination of timeliness and accuracy
            if (isMoreAccurate)
            {
                return true;
            }
            else if (isNewer && !isLessAccurate)
            {
                return true;
            }
            else if (isNewer && !isSignificantlyLessAccurate && isFromSameProvider)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive. Two null providers count as the same.
        /// </summary>
        internal static bool IsSameProvider(string provider1, string provider2)
        {
            if (provider1 == null)
            {
                return provider2 == null;
            }
            return provider1.Equals(provider2);
        }
    }
}
