using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.Chat.Net
{
    /// <summary>
    /// A team or a user, as the chat API lists them.
    /// </summary>
    internal class NamedItem
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// The chat API over HTTP and JSON. Each request carries the team auth token as its raw
    /// Authorization header, as the file upload does; a status other than 2xx throws
    /// HttpRequestException.
    /// </summary>
    internal class ChatApiClient
    {
        private static readonly HttpClient _client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };
        private string _baseUri;
        private Func<string> _authToken;

        public ChatApiClient(string baseUri, Func<string> authToken)
        {
            this._baseUri = baseUri.TrimEnd('/') + "/";
            this._authToken = authToken;
        }

        public async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            using (var request = new HttpRequestMessage(method, this._baseUri + path))
            {
                request.Headers.TryAddWithoutValidation("Authorization", this._authToken());
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                using (var response = await _client.SendAsync(request).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<T>(json);
                }
            }
        }

        /// <summary>
        /// For the synchronous callers (Team, Channel.Post); runs off the caller's context.
        /// </summary>
        public T Send<T>(HttpMethod method, string path, object body = null)
        {
            return Task.Run(() => this.SendAsync<T>(method, path, body)).GetAwaiter().GetResult();
        }
    }
}
