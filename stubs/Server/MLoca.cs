// Stand-in for the MLoca API (mobiles, business-button state, device configurations, file plot
// settings, the MGate address) under /mloca/api, and for the MGate UDP receiver that takes the
// handset's position frames and keeps the last state of each mobile. State in memory, seeded from
// the "mloca" section of data.json: customers, mobiles, and the tokens that name a customer.
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer;

public sealed class MLocaServer
{
	static readonly ConditionalWeakTable<ServerHost, MLocaServer> servers = new ConditionalWeakTable<ServerHost, MLocaServer>();

	readonly object sync = new object();
	readonly JObject data;
	readonly Dictionary<string, JObject> states = new Dictionary<string, JObject>();

	MLocaServer(JObject data) { this.data = data; }

	/// <summary>The MLoca server of a running host.</summary>
	public static MLocaServer Of(ServerHost host) => servers.TryGetValue(host, out var s) ? s : null;

	/// <summary>The last state MGate took from a mobile's frame; null before the first one.</summary>
	public JObject LastState(string mobileId)
	{
		lock (sync) return states.TryGetValue(mobileId, out var s) ? (JObject)s.DeepClone() : null;
	}

	public static void Attach(ServerHost host, WebApplication app, int basePort)
	{
		var server = new MLocaServer(host.Data["mloca"] as JObject ?? new JObject());
		servers.Add(host, server);

		var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, basePort == 0 ? 0 : basePort + 2));
		var mgatePort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
		host.AddSocket("mgate", mgatePort, udp);
		_ = server.ReceiveAsync(udp);

		var api = app.MapGroup("/mloca/api");
		api.MapGet("/v1/Mobile", (HttpRequest r) => server.Call(r, c => server.MobileReply(c, m => (string)m["mobileID"] == r.Query["mobileId"].ToString())));
		api.MapGet("/v1/Mobile/Device", (HttpRequest r) => server.Call(r, c => server.MobileReply(c, m => (string)m["deviceId"] == r.Query["deviceId"].ToString())));
		api.MapGet("/v1/MobileState/ButtonState", (HttpRequest r) => server.Call(r, c =>
		{
			var m = server.Mobile(c, r.Query["mobileID"].ToString());
			return m == null ? MobileNotFound() : Json(new JObject { ["mobileID"] = m["mobileID"], ["buttonState"] = ((int?)m["buttonState"] ?? 0).ToString() });
		}));
		api.MapGet("/v1/DeviceConfigurations", (HttpRequest r) => server.Call(r, c =>
		{
			var customer = server.Customer(c);
			if (customer == null)
				return CustomerNotFound();
			var names = customer["btnNames"] as JArray ?? new JArray();
			var setting = new JObject { ["customerCd"] = c, ["btnCount"] = Math.Min(names.Count, 10) };
			for (int i = 0; i < 10; i++)
				setting[$"btn{i + 1:00}Name"] = i < names.Count ? names[i] : "";
			return Json(new JObject { ["bizButtonSetting"] = setting, ["optionFuncs"] = customer["optionFuncs"] ?? new JArray() });
		}));
		api.MapGet("/v1/ServerInfos", (HttpRequest r) => server.Call(r, c =>
			server.Customer(c) == null ? CustomerNotFound() : Json(new JObject { ["address"] = "127.0.0.1", ["port"] = mgatePort })));
		api.MapGet("/v1/FilePlotSetting/GetList", (HttpRequest r) => server.Call(r, c =>
		{
			var customer = server.Customer(c);
			return customer == null ? CustomerNotFound() : Json(customer["filePlotSettings"] ?? new JArray());
		}));
		api.MapPost("/v1.0/Mobile/Edit", async (HttpRequest r) =>
		{
			var body = await Body(r);
			return server.Call(r, c =>
			{
				var m = server.Mobile(c, (string)Field(body, "mobileID"));
				if (m == null)
					return MobileNotFound();
				m["mobileNo"] = Field(body, "mobileNo") ?? m["mobileNo"];
				m["name"] = Field(body, "name") ?? m["name"];
				return Json(new JObject { ["mobileID"] = m["mobileID"], ["mobileNo"] = m["mobileNo"], ["name"] = m["name"] });
			});
		});
		api.MapPost("/v1.0/MobileState", async (HttpRequest r) =>
		{
			var body = await Body(r);
			return server.Call(r, c =>
			{
				var m = server.Mobile(c, (string)Field(body, "mid"));
				if (m == null)
					return MobileNotFound();
				// Event 6 carries the pressed business button: it becomes the mobile's state.
				var button = (Field(body, "evt") as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(e => (int?)Field(e, "id") == 6);
				if (button != null)
					m["buttonState"] = (int)Field(button, "val");
				var state = ((int?)m["buttonState"] ?? 0).ToString();
				return Json(new JObject { ["evt"] = new JArray(new JObject { ["id"] = "6", ["val"] = state }) });
			});
		});
		api.MapPost("/v1.0/Message/ReadStatus", async (HttpRequest r) =>
		{
			var body = await Body(r);
			return server.Call(r, c =>
			{
				var m = server.Mobile(c, (string)Field(body, "mobileID"));
				if (m == null)
					return MobileNotFound();
				var read = m["readMessageIds"] as JArray ?? (JArray)(m["readMessageIds"] = new JArray());
				if (!read.Any(id => (string)id == (string)Field(body, "messageId")))
					read.Add(Field(body, "messageId"));
				return Results.Ok();
			});
		});
	}

	/// <summary>Runs a call for the customer the Authorization token names; 401 without one.</summary>
	IResult Call(HttpRequest request, Func<string, IResult> call)
	{
		var token = request.Headers.Authorization.ToString();
		lock (sync)
		{
			var customer = token.Length == 0 ? null : (string)data["tokens"]?[token];
			return customer == null ? Error(401, "unauthorized", "The token is not valid.") : call(customer);
		}
	}

	JObject Customer(string customerCd) =>
		(data["customers"] as JArray)?.OfType<JObject>().FirstOrDefault(c => (string)c["customerCd"] == customerCd);

	/// <summary>A mobile of the customer by its id; null when the customer has no such mobile.</summary>
	JObject Mobile(string customerCd, string mobileId) =>
		(data["mobiles"] as JArray)?.OfType<JObject>().FirstOrDefault(m => (string)m["customerCd"] == customerCd && (string)m["mobileID"] == mobileId);

	IResult MobileReply(string customerCd, Func<JObject, bool> match)
	{
		var m = (data["mobiles"] as JArray)?.OfType<JObject>().FirstOrDefault(m => (string)m["customerCd"] == customerCd && match(m));
		if (m == null)
			return MobileNotFound();
		return Json(new JObject { ["mobileID"] = m["mobileID"], ["mobileNo"] = m["mobileNo"], ["mobileType"] = m["mobileType"], ["name"] = m["name"], ["customerCd"] = m["customerCd"] });
	}

	async Task ReceiveAsync(UdpClient udp)
	{
		while (true)
		{
			UdpReceiveResult received;
			try
			{
				received = await udp.ReceiveAsync();
			}
			catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
			{
				return;
			}
			Take(received.Buffer);
		}
	}

	/// <summary>
	/// Takes one MGate frame: 01 02 | u16 big-endian total length | FuncID | MsgType | u16 ProcID |
	/// child | BCC (XOR of every byte before it) | 03. A position notify (MsgType 0x10) has the
	/// child version | priority | A2 | UTF-8 JSON of the mobile's state. Other frames are dropped.
	/// </summary>
	void Take(byte[] f)
	{
		if (f.Length < 13 || f[0] != 0x01 || f[1] != 0x02 || f[^1] != 0x03 || (f[2] << 8 | f[3]) != f.Length)
			return;
		byte bcc = 0;
		for (int i = 0; i < f.Length - 2; i++)
			bcc ^= f[i];
		if (bcc != f[^2] || f[5] != 0x10 || f[10] != 0xA2)
			return;
		JObject state;
		try
		{
			state = JObject.Parse(Encoding.UTF8.GetString(f, 11, f.Length - 13));
		}
		catch (JsonException)
		{
			return;
		}
		var mobileId = (string)state["mid"];
		lock (sync)
		{
			if (!(data["mobiles"] as JArray ?? new JArray()).Any(m => (string)m["mobileID"] == mobileId))
				return;
			states[mobileId] = state;
		}
	}

	static async Task<JObject> Body(HttpRequest request)
	{
		using var reader = new StreamReader(request.Body, Encoding.UTF8);
		return JObject.Parse(await reader.ReadToEndAsync());
	}

	/// <summary>The client's JSON names are matched without regard to case.</summary>
	static JToken Field(JObject o, string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);

	static IResult Json(JToken body, int status = 200) =>
		Results.Content(body.ToString(Formatting.None), "application/json", Encoding.UTF8, status);

	static IResult Error(int status, string code, string message) =>
		Json(new JObject { ["code"] = code, ["statusCode"] = status, ["message"] = message }, status);

	static IResult MobileNotFound() => Error(404, "mobileNotFound", "The mobile is not registered.");

	static IResult CustomerNotFound() => Error(404, "customerNotFound", "The customer is not registered.");
}
