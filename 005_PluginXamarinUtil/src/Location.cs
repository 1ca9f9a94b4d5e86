/*
 * Plain position and address types with a distance helper. CalculateDistance applies the haversine
 * formula on a sphere of radius 6371 km and converts to miles when asked. FromAndroid copies an
 * Android fix and keeps an optional reading null when the platform does not have it. Geocoding
 * turns up to ten platform addresses into Placemarks.
 */
namespace Plugin.XamarinUtil;

public enum DistanceUnits
{
	Kilometers,
	Miles,
}

public class Location
{
	/// <summary>
	/// Mean Earth radius; distances are figured on a sphere, so they can differ slightly from an
	/// ellipsoid measure.
	/// </summary>
	const double EarthRadiusKm = 6371.0;
	/// <summary>
	/// Length of the international mile in kilometres.
	/// </summary>
	const double KmPerMile = 1.609344;

	public Location()
	{
	}

	public Location(double latitude, double longitude)
	{
		Latitude = latitude;
		Longitude = longitude;
		// Points made here are stamped with the current time; FromAndroid replaces it with the
		// fix's own time.
		Timestamp = DateTimeOffset.UtcNow;
	}

	public double Latitude { get; set; }
	public double Longitude { get; set; }
	public double? Altitude { get; set; }
	/// <summary>Horizontal accuracy in metres.</summary>
	public double? Accuracy { get; set; }
	/// <summary>Metres per second.</summary>
	public double? Speed { get; set; }
	/// <summary>Degrees from true north.</summary>
	public double? Course { get; set; }
	public DateTimeOffset Timestamp { get; set; }

	/// <summary>
	/// Great-circle distance by the haversine formula.
	/// </summary>
	public static double CalculateDistance(double latitudeStart, double longitudeStart, Location locationEnd, DistanceUnits units)
	{
		double dLat = ToRadians(locationEnd.Latitude - latitudeStart);
		double dLon = ToRadians(locationEnd.Longitude - longitudeStart);
		double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
			+ Math.Cos(ToRadians(latitudeStart)) * Math.Cos(ToRadians(locationEnd.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
		// From (0, 0) to (0, 1): dLon is 0.017453 rad and a is about 0.0000762. The central angle
		// is then 0.017453 rad, and the distance is about 111.19 km, or 69.09 miles.
		double km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		return units == DistanceUnits.Miles ? km / KmPerMile : km;
	}

	static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

	/// <summary>
	/// Android's Time is milliseconds since the Unix epoch, so the Timestamp is in UTC. A reading
	/// whose Has flag is false becomes null rather than its zero value.
	/// </summary>
	internal static Location FromAndroid(Android.Locations.Location l) => new Location(l.Latitude, l.Longitude)
	{
		Altitude = l.HasAltitude ? l.Altitude : null,
		Accuracy = l.HasAccuracy ? l.Accuracy : null,
		Speed = l.HasSpeed ? l.Speed : null,
		Course = l.HasBearing ? l.Bearing : null,
		Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(l.Time),
	};
}

public class Placemark
{
	public Location Location { get; set; }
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

public static class Geocoding
{
	/// <summary>
	/// Reverse geocoding through the platform geocoder; no address found gives an empty list.
	/// </summary>
	public static async Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
	{
		var geocoder = new Android.Locations.Geocoder(Platform.AppContext);
		// At most ten addresses are asked for; each Placemark's Location takes the address's own
		// coordinates and the current time.
		var addresses = await geocoder.GetFromLocationAsync(latitude, longitude, 10);
		return addresses.Select(a => new Placemark
		{
			Location = new Location(a.Latitude, a.Longitude),
			AdminArea = a.AdminArea,
			CountryCode = a.CountryCode,
			CountryName = a.CountryName,
			FeatureName = a.FeatureName,
			Locality = a.Locality,
			PostalCode = a.PostalCode,
			SubAdminArea = a.SubAdminArea,
			SubLocality = a.SubLocality,
			SubThoroughfare = a.SubThoroughfare,
			Thoroughfare = a.Thoroughfare,
		}).ToList();
	}
}
