/*
 * Calls the Maps geocoding endpoint once per lookup through one shared HttpClient and turns the
 * JSON into a list of formatted addresses.
 */
using Newtonsoft.Json;

namespace Galrinor.Shared
{
    /// <summary>
    /// The address of a position, looked up with the Maps geocoding API and the customer's key.
    /// </summary>
    public static class ReverseGeocoding
    {
        private static readonly HttpClient _client = new HttpClient();

        public static async Task<GeocodingResponse> ReverseGeocodingByMapsApiAsync(double latitude, double longitude, string apiKey)
        {
            // The invariant culture always writes a dot, e.g. 35.5, where some cultures would
            // write 35,5 and break the latlng pair. The key is escaped so that its characters
            // cannot split the query.
            var uri = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "https://maps.googleapis.com/maps/api/geocode/json?latlng={0},{1}&key={2}", latitude, longitude, Uri.EscapeDataString(apiKey));
            // A non-success HTTP status makes GetStringAsync throw; after ConfigureAwait(false)
            // the rest may run off the caller's context.
            var json = await _client.GetStringAsync(uri).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<GeocodingResponse>(json);
        }

        public class GeocodingResponse
        {
            /// <summary>
            /// Stays null when the response has no results key.
            /// </summary>
            public List<GeocodingResult> results { get; set; }
        }

        public class GeocodingResult
        {
            public string formatted_address { get; set; }
        }
    }
}
