/*
 * Client for the event and tracking upload APIs. Each call builds a fresh HttpClient on
 * HttpGZipClientHandler and adds the token from IMLocaTeamAuth as Authorization. It then posts
 * JSON to a path under the base URI. Any status other than 200 throws an Exception whose message
 * is the response text. Event uploads wrap one key and value with a time and a position. Tracking
 * uploads send a batch of positions as a JSON string, and the first one also serves as the current
 * position.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.MLoca.Models;
using Plugin.MLoca.Net.Http;

namespace Plugin.MLoca
{
    public class RealTimeEventApiClient
    {
        /// <summary>
        /// Paths such as /v1.0/Events are appended as plain text, so a trailing slash here gives a
        /// double slash.
        /// </summary>
        private string _apiBaseUri;
        private IMLocaTeamAuth _accountApi;
        public RealTimeEventApiClient(string apiBaseUri, IMLocaTeamAuth accountApi)
        {
            _apiBaseUri = apiBaseUri;
            _accountApi = accountApi;
        }

        /// <summary>
        /// val is first turned into JSON text, which is then stored as a string field. So the
        /// number 5 travels as the string "5", and a text value keeps its quotes inside the string.
        /// </summary>
        public async Task UploadEventAsync(IdentityInfo id, DateTimeOffset tp, string key, object val, Position pos, CancellationToken ct = default(CancellationToken))
        {
            using (var cli = CreateHttpClient())
            {
                // The token is fetched on every call, so a renewed token is used by the next
                // upload.
                cli.DefaultRequestHeaders.Add("Authorization", _accountApi.GetToken());
                // Time keeps tp's own offset through K and includes milliseconds, for example
                // ending in .123+09:00.
                HttpContent content = new StringContent(JsonConvert.SerializeObject(new EventPublishRequest
                {
                    Identity = id,
                    Key = key,
                    Val = JsonConvert.SerializeObject(val),
                    Time = tp.ToString("yyyy-MM-ddTHH:mm:ss.fffK"),
                    Position = pos
                }), Encoding.UTF8, "application/json");
                // Only this post observes ct. Reading the body afterwards does not.
                HttpResponseMessage ret = await cli.PostAsync(_apiBaseUri + "/v1.0/Events", content, ct).ConfigureAwait(false);
                string retString = await (ret.Content.ReadAsStringAsync()).ConfigureAwait(false);
                // Any other status, 201 or 204 included, throws with the body text as the message.
                if (ret.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(retString);
                }
                return;
            }
        }

        /// <summary>
        /// Blocks the caller until the async upload finishes. Failures arrive wrapped in an
        /// AggregateException thrown by Wait.
        /// </summary>
        public void UploadLocations(IdentityInfo id, PositionAt[] pos, Address lastAddress)
        {
            Task.Run(async () =>
            {
                await UploadLocationsAsync(id, pos, lastAddress);
            }).Wait();
        }

        /// <summary>
        /// pos needs at least one element. An empty array throws IndexOutOfRangeException and a
        /// null one throws NullReferenceException.
        /// </summary>
        public async Task UploadLocationsAsync(IdentityInfo id, PositionAt[] pos, Address lastAddress)
        {
            using (var cli = CreateHttpClient())
            {
                cli.DefaultRequestHeaders.Add("Authorization", _accountApi.GetToken());
                var req = new TrackingUpdateRequest();
                req.Mobiles = new TrackingUpdateRequest.Mobile[1];
                req.Mobiles[0] = new TrackingUpdateRequest.Mobile();
                req.Mobiles[0].Identity = id;
                // pos[0] supplies both the request time and the current position.
                req.Mobiles[0].Time = pos[0].Time;
                req.Mobiles[0].Position = pos[0];
                req.Mobiles[0].TrackCompressionType = CompressionType.None;
                // The whole array, pos[0] included, is sent again as a JSON string in track. With
                // three points, track holds three and the position repeats the first. The
                // compression type None matches this plain text.
                req.Mobiles[0].Track = JsonConvert.SerializeObject(pos);
                if (lastAddress != null)
                {
                    // Without a last address, addr is sent as null.
                    req.Mobiles[0].Address = lastAddress;
                }
                HttpContent content = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
                // This post takes no cancellation token, so it is bounded only by the HttpClient
                // timeout.
                HttpResponseMessage ret = await cli.PostAsync(_apiBaseUri + "/v1.0/Trackings", content).ConfigureAwait(false);
                string retString = await (ret.Content.ReadAsStringAsync()).ConfigureAwait(false);
                if (ret.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(retString);
                }
                return;
            }
        }
        /// <summary>
        /// A new client and handler for each call, disposed by the using blocks.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            return new HttpClient(new HttpGZipClientHandler());
        }

        /// <summary>
        /// Body of the event post. Because of JsonRequired, Identity and Time must be non-null when
        /// serialized.
        /// </summary>
        public class EventPublishRequest
        {
            [JsonRequired]
            [JsonProperty("id")]
            public IdentityInfo Identity { get; set; }
            [JsonRequired]
            [JsonProperty("tm")]
            public string Time { get; set; }
            [JsonProperty("key")]
            public string Key { get; set; }
            [JsonProperty("val")]
            public string Val { get; set; }
            [JsonProperty("pos")]
            public Position Position { get; set; }
        }

        /// <summary>
        /// Body of the tracking post. Mobiles has no JsonProperty, so its JSON key is Mobiles.
        /// </summary>
        public class TrackingUpdateRequest
        {
            public Mobile[] Mobiles { get; set; }
            public class Mobile
            {
                [JsonRequired]
                [JsonProperty("id")]
                public IdentityInfo Identity { get; set; }
                [JsonRequired]
                [JsonProperty("tm")]
                public string Time { get; set; }
                [JsonProperty("pos")]
                public Position Position { get; set; }
                [JsonProperty("addr")]
                public Address Address { get; set; }
                [JsonProperty("track")]
                public string Track { get; set; }
                /// <summary>
                /// StringEnumConverter writes the member name, such as None, instead of its number.
                /// </summary>
                [JsonProperty("trackCompType")]
                [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
                public CompressionType TrackCompressionType { get; set; }
            }
        }

    }
}
