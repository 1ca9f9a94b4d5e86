// Stand-in for the Galrinor web API (licences, session-server infos, groups, user agents, app
// infos, functional and app settings, maps key, multi-profile reset) under /galrinor/api. Its
// state is the "galrinor" section of data.json, kept and changed in memory (lock the section to
// read it from another module). The Authorization header (a raw token) picks the customer whose
// "authTokens" hold it. A licence is a registered user agent bound to a device; the licence
// calls refuse every request (no licence can be had here), so only the data binds a device.
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer;

static class GalrinorApi
{
	const string Prefix = "/galrinor/api";

	public static void Attach(ServerHost host, WebApplication app, int basePort)
	{
		if (host.Data["galrinor"] is not JObject)
			host.Data["galrinor"] = new JObject { ["customers"] = new JArray() };
		var state = (JObject)host.Data["galrinor"];

		// Each route: the caller's customer (or 401), the request body, then the answer, under the lock.
		void Route(string method, string path, Func<JObject, HttpContext, JObject, IResult> handle)
		{
			app.MapMethods(Prefix + path, new[] { method }, async (HttpContext ctx) =>
			{
				string text = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync();
				JObject body;
				try { body = text.Trim().Length == 0 ? new JObject() : JObject.Parse(text); }
				catch (JsonException) { return Error(422, "invalidParam"); }
				lock (state)
				{
					var token = ctx.Request.Headers.Authorization.ToString();
					var customer = Customers(state).FirstOrDefault(c => token.Length > 0 && (c["authTokens"] as JArray)?.Any(t => (string)t == token) == true);
					return customer == null ? Error(401, "authorizeError") : handle(customer, ctx, body);
				}
			});
		}

		// The licence server stands in for one that can't be had here: it refuses every licence
		// (activation by account or auth code, re-activation) and knows none to release. A device is
		// bound to its agent only by the data the server starts with.
		Route("POST", "/v1.1/Licenses", (customer, ctx, body) => Error(400, "licenseCountOver"));

		Route("PUT", "/v1/Licenses", (customer, ctx, body) => Error(404, "licenseNotFound"));

		Route("GET", "/v1/ServerInfos/{customerCd}", (customer, ctx, body) =>
		{
			if ((string)ctx.Request.RouteValues["customerCd"] != (string)customer["customerCd"])
				return Error(404, "customerNotFound");
			var endPoints = new JArray();
			try { endPoints.Add(new JObject { ["Address"] = "127.0.0.1", ["Port"] = host.Port("session") }); }
			catch (KeyNotFoundException) { }
			return Json(new JObject { ["SessionServerTcpEndPoints"] = endPoints });
		});

		Route("GET", "/v1/Groups/{customerCd}", (customer, ctx, body) =>
		{
			if ((string)ctx.Request.RouteValues["customerCd"] != (string)customer["customerCd"])
				return Error(404, "customerNotFound");
			var groups = Groups(customer).Select(g => new JObject
			{
				["Cd"] = (string)g["cd"],
				["Name"] = g["name"],
				["Members"] = new JArray(Members(g).Select(m => new JObject { ["Cd"] = m.ToString() })),
			});
			return Json(new JObject
			{
				["Groups"] = new JArray(groups),
				["MaxJoinGroupCount"] = customer["maxJoinGroupCount"] ?? 0,
				["MaxJoinChannelCount"] = customer["maxJoinChannelCount"] ?? 0,
				["MaxAvailableGroupCd"] = customer["maxAvailableGroupCd"] ?? 0,
			});
		});

		Route("POST", "/v1/UserAgents/Device", (customer, ctx, body) =>
		{
			var ua = ByDevice(customer, (string)body["DeviceId"]);
			return ua == null ? Error(404, "userAgentNotFound") : Json(Info(customer, ua));
		});

		Route("GET", "/v1/UserAgents", (customer, ctx, body) =>
			Json(new JObject { ["data"] = new JArray(UserAgents(customer).Select(u => Info(customer, u))) }));

		Route("POST", "/v1/UserAgents/Group", (customer, ctx, body) =>
		{
			var ua = ByDevice(customer, (string)body["DeviceId"]);
			if (ua == null)
				return Error(404, "userAgentNotFound");
			int cd = (int)ua["cd"];
			var joined = (body["SubGroupCds"] as JArray ?? new JArray()).Select(s => (string)s).Append((string)body["MainGroupCd"]).ToHashSet();
			foreach (var g in Groups(customer))
			{
				var members = Members(g);
				foreach (var m in members.Where(m => (int)m == cd).ToList())
					m.Remove();
				if (joined.Contains((string)g["cd"]))
					members.Add(cd);
			}
			// The channels joined are the main group's: a new main group drops the old one's.
			if ((string)ua["mainGroupCd"] != (string)body["MainGroupCd"])
				ua["currentChannelNos"] = null;
			ua["mainGroupCd"] = body["MainGroupCd"];
			return Json(Info(customer, ua));
		});

		Route("POST", "/v1/UserAgents/Channel", (customer, ctx, body) =>
		{
			var ua = ByDevice(customer, (string)body["DeviceId"]);
			if (ua == null)
				return Error(404, "userAgentNotFound");
			// The channels joined, as "group#channel" pairs separated by commas.
			ua["currentChannelNos"] = string.Join(",", (body["ChannelNos"] as JArray ?? new JArray()).Select(n => $"{body["GroupCd"]}#{n}"));
			return Json(Info(customer, ua));
		});

		Route("PUT", "/v1/UserAgents/UserAgentCd", (customer, ctx, body) =>
		{
			var ua = ByDevice(customer, (string)body["DeviceId"]);
			if (ua == null)
				return Error(404, "userAgentNotFound");
			int oldCd = (int)ua["cd"], newCd = (int)body["UserAgentCd"];
			if (UserAgents(customer).Any(u => u != ua && (int)u["cd"] == newCd))
				return Error(400, "userAgentCdAlreadyExists");
			ua["cd"] = newCd;
			foreach (var m in Groups(customer).SelectMany(g => Members(g)).Where(m => (int)m == oldCd).ToList())
				m.Replace(newCd);
			return Json(new JObject());
		});

		Route("PUT", "/v1/UserAgents/Edit", (customer, ctx, body) =>
		{
			var ua = ByDevice(customer, (string)body["DeviceId"]);
			if (ua == null)
				return Error(404, "userAgentNotFound");
			if (string.IsNullOrWhiteSpace((string)body["DisplayName"]))
				return Error(400, "invalidDisplayName");
			ua["name"] = body["DisplayName"];
			return Json(new JObject());
		});

		Route("PUT", "/v1/AppInfos/{id}", (customer, ctx, body) =>
		{
			var ua = ById(customer, ctx);
			if (ua == null)
				return Error(404, "userAgentNotFound");
			ua["appInfo"] = body;
			return Json(new JObject());
		});

		Route("PUT", "/v1/FunctionalSettings/{id}", (customer, ctx, body) =>
		{
			var ua = ById(customer, ctx);
			if (ua == null)
				return Error(404, "userAgentNotFound");
			ua["cryptOn"] = (bool?)body["cryptOn"] == true;
			return Json(new JObject());
		});

		Route("GET", "/v1/FunctionalSettings/{id}", (customer, ctx, body) =>
		{
			var ua = ById(customer, ctx);
			return ua == null ? Error(404, "userAgentNotFound") : Json(new JObject { ["cryptOn"] = (bool?)ua["cryptOn"] == true });
		});

		Route("GET", "/v1/AppSetting/Assign/{deviceId}", (customer, ctx, body) =>
		{
			var ua = ByDevice(customer, (string)ctx.Request.RouteValues["deviceId"]);
			if (ua == null)
				return Error(404, "userAgentNotFound");
			// Current: the latest assignment already started; next: the first one still to come.
			var now = DateTime.Now;
			var assigns = (customer["appSettingAssigns"] as JArray ?? new JArray()).OfType<JObject>()
				.Where(a => (int)a["userAgentCd"] == (int)ua["cd"]).OrderBy(a => (DateTime)a["startDatetime"]).ToList();
			JObject Assigned(JObject a) => a == null ? null : new JObject
			{
				["customerCd"] = customer["customerCd"],
				["userAgentCd"] = ((int)ua["cd"]).ToString(),
				["startDatetime"] = a["startDatetime"],
				["assignedSettingId"] = a["assignedSettingId"],
				["settingRevNo"] = Settings(customer).FirstOrDefault(s => (long)s["id"] == (long)a["assignedSettingId"])?["revno"] ?? 0,
			};
			return Json(new JObject
			{
				["assignedCurrent"] = Assigned(assigns.LastOrDefault(a => (DateTime)a["startDatetime"] <= now)),
				["assignedNext"] = Assigned(assigns.FirstOrDefault(a => (DateTime)a["startDatetime"] > now)),
			});
		});

		Route("PUT", "/v1/AppSetting/Apply", (customer, ctx, body) =>
		{
			var ua = ByDevice(customer, (string)body["DeviceId"]);
			if (ua == null)
				return Error(404, "userAgentNotFound");
			ua["appliedSetting"] = body;
			return Json(new JObject());
		});

		Route("GET", "/v1/AppSetting/{settingId:long}", (customer, ctx, body) =>
		{
			long id = long.Parse((string)ctx.Request.RouteValues["settingId"]);
			var s = Settings(customer).FirstOrDefault(x => (long)x["id"] == id);
			if (s == null)
				return Error(404, "appSettingNotFound");
			return Json(new JObject
			{
				["id"] = s["id"],
				["revno"] = s["revno"],
				["customerCd"] = customer["customerCd"],
				["no"] = s["no"],
				["name"] = s["name"],
				["settingJson"] = new JObject { ["ss"] = s["setting"] }.ToString(Formatting.None),
				["isDefault"] = ((bool?)s["isDefault"] == true).ToString().ToLowerInvariant(),
			});
		});

		Route("POST", "/v1/MapsApi", (customer, ctx, body) =>
		{
			var key = (customer["mapsApikeys"] as JArray ?? new JArray()).OfType<JObject>()
				.FirstOrDefault(k => (string)k["packageName"] == (string)body["PackageName"] && (string)k["platform"] == (string)body["Platform"]);
			return key == null ? Error(404, "mapsApikeyNotFound") : Json(new JObject { ["apikey"] = key["apikey"] });
		});

		Route("GET", "/v1/MultiProfile/ResetReuest/Get", (customer, ctx, body) =>
		{
			if ((string)ctx.Request.Query["customerCd"] != (string)customer["customerCd"])
				return Error(404, "customerNotFound");
			var r = customer["resetRequest"] as JObject;
			return Results.Text(r == null ? "null" : new JObject
			{
				["Id"] = r["id"],
				["CustomerCd"] = customer["customerCd"],
				["RequestDatetime"] = r["requestDatetime"],
				["IsCanceled"] = r["isCanceled"] ?? false,
			}.ToString(), "application/json", Encoding.UTF8);
		});
	}

	static IEnumerable<JObject> Customers(JObject state) => (state["customers"] as JArray ?? new JArray()).OfType<JObject>();

	static IEnumerable<JObject> UserAgents(JObject customer) => (customer["userAgents"] as JArray ?? new JArray()).OfType<JObject>();

	static IEnumerable<JObject> Groups(JObject customer) => (customer["groups"] as JArray ?? new JArray()).OfType<JObject>();

	static IEnumerable<JObject> Settings(JObject customer) => (customer["appSettings"] as JArray ?? new JArray()).OfType<JObject>();

	static JArray Members(JObject group) => (JArray)(group["members"] ??= new JArray());

	static JObject ByDevice(JObject customer, string deviceId) =>
		string.IsNullOrEmpty(deviceId) ? null : UserAgents(customer).FirstOrDefault(u => (string)u["deviceId"] == deviceId);

	/// <summary>A user agent by its ID in the path; only one that holds a licence counts.</summary>
	static JObject ById(JObject customer, HttpContext ctx) =>
		UserAgents(customer).FirstOrDefault(u => ((long)u["id"]).ToString() == (string)ctx.Request.RouteValues["id"] && !string.IsNullOrEmpty((string)u["deviceId"]));

	static JObject Info(JObject customer, JObject ua)
	{
		int cd = (int)ua["cd"];
		string main = (string)ua["mainGroupCd"];
		return new JObject
		{
			["Id"] = ua["id"],
			["UaType"] = ua["uaType"] ?? 0,
			["Cd"] = cd.ToString(),
			["Name"] = ua["name"],
			["MainGroupCd"] = main,
			["PstnOn"] = (bool?)ua["pstnOn"] == true,
			["Priority"] = ua["priority"] ?? 0,
			["SubGroupCds"] = new JArray(Groups(customer).Where(g => (string)g["cd"] != main && Members(g).Any(m => (int)m == cd)).Select(g => (string)g["cd"])),
			["CurrentChannelNos"] = ua["currentChannelNos"],
		};
	}

	static IResult Json(JObject o) => Results.Text(o.ToString(), "application/json", Encoding.UTF8);

	static IResult Error(int status, string code) =>
		Results.Text(new JObject { ["Code"] = code, ["Message"] = code }.ToString(), "application/json", Encoding.UTF8, status);
}
