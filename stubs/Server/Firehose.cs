// Stand-in for AWS Kinesis Firehose as the app's event log sends to it: PutRecordBatch into a
// delivery stream, with the Cognito login that the account API's id token gives. POST
// /firehose/{stream} {records:[base64 data,...]} with the header Authorization: <id token> keeps
// each record's data (UTF-8 text: the event logs as newline-separated JSON) under its stream and
// answers as PutRecordBatch does, {FailedPutCount, RequestResponses:[{RecordId}]}; a token the
// account API did not issue, or that has expired, gets 401. GET /firehose/{stream} lists what the
// stream received, {records:[text,...]}, as its destination bucket would hold it. In memory.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer;

static class FirehoseServer
{
	public static void Attach(ServerHost host, WebApplication app, int basePort)
	{
		var streams = new Dictionary<string, List<string>>();

		app.MapPost("/firehose/{stream}", async (HttpRequest r, string stream) =>
		{
			if (AccountServer.Of(host)?.CustomerOf(r.Headers.Authorization.ToString()) == null)
				return Reply(401, new JObject { ["message"] = "The login token is not valid." });
			var texts = new List<string>();
			try
			{
				var body = JObject.Parse(await new StreamReader(r.Body, Encoding.UTF8).ReadToEndAsync());
				foreach (var record in body["records"] as JArray ?? throw new FormatException())
					texts.Add(Encoding.UTF8.GetString(Convert.FromBase64String((string)record)));
			}
			catch (Exception e) when (e is JsonException || e is FormatException || e is ArgumentException)
			{
				return Reply(400, new JObject { ["message"] = "The body must be {records:[base64 data,...]}." });
			}
			lock (streams)
			{
				if (!streams.TryGetValue(stream, out var list))
					streams[stream] = list = new List<string>();
				list.AddRange(texts);
			}
			var ids = texts.Select(_ => new JObject { ["RecordId"] = Guid.NewGuid().ToString("N") });
			return Reply(200, new JObject { ["FailedPutCount"] = 0, ["RequestResponses"] = new JArray(ids) });
		});

		app.MapGet("/firehose/{stream}", (string stream) =>
		{
			lock (streams)
				return Reply(200, new JObject { ["records"] = new JArray(streams.TryGetValue(stream, out var list) ? list : new List<string>()) });
		});
	}

	static IResult Reply(int status, JObject o) => Results.Text(o.ToString(), "application/json", Encoding.UTF8, status);
}
