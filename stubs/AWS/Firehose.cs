// Stand-in for the AWSSDK.CognitoIdentity and AWSSDK.KinesisFirehose packages (not served).
// The Cognito credentials hold the logins they are given; the Firehose client delivers each
// PutRecordBatch to the endpoint named by AWS_ENDPOINT_URL_FIREHOSE (AWS's own variable for a
// service's endpoint; the start points it at stubs/Server) as POST {endpoint}/firehose/{stream}
// with {"records": [base64 data...]} and the logins' token as Authorization. With no endpoint
// there is no service to reach and the call fails as an unreachable one does.
using System.Net.Http;
using System.Text;
using Amazon.CognitoIdentity;
using Amazon.KinesisFirehose.Model;
using Newtonsoft.Json.Linq;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : IDisposable
    {
        readonly Dictionary<string, string> logins = new Dictionary<string, string>();

        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }

        public IReadOnlyDictionary<string, string> Logins => logins;

        public void AddLogin(string providerName, string token) => logins[providerName] = token;

        public void Dispose() => logins.Clear();
    }
}

namespace Amazon.KinesisFirehose.Model
{
    public class Record
    {
        public MemoryStream Data { get; set; }
    }

    public class PutRecordBatchResponse
    {
    }
}

namespace Amazon.KinesisFirehose
{
    public class AmazonKinesisFirehoseClient : IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        readonly CognitoAWSCredentials credentials;

        public AmazonKinesisFirehoseClient(CognitoAWSCredentials credentials, RegionEndpoint region)
        {
            this.credentials = credentials;
        }

        public async Task<PutRecordBatchResponse> PutRecordBatchAsync(string deliveryStreamName, List<Record> records, CancellationToken cancellationToken = default)
        {
            var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_FIREHOSE");
            if (string.IsNullOrEmpty(endpoint))
                throw new HttpRequestException("No Firehose endpoint is reachable.");
            var body = new JObject { ["records"] = new JArray(records.Select(r => Convert.ToBase64String(r.Data.ToArray()))) };
            using var request = new HttpRequestMessage(HttpMethod.Post, $"{endpoint.TrimEnd('/')}/firehose/{Uri.EscapeDataString(deliveryStreamName)}")
            {
                Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json"),
            };
            request.Headers.TryAddWithoutValidation("Authorization", credentials.Logins.Values.FirstOrDefault() ?? "");
            using var response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return new PutRecordBatchResponse();
        }

        public void Dispose()
        {
        }
    }
}
