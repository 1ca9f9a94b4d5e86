// Stand-in for the account API under /account/api (the app's account base URI is
// `{server}account/api`): id and refresh tokens by account password or by a one-time auth code,
// id tokens renewed by refresh token, and auth codes handed out to a signed-in account. Also the
// vendor's web pages under /pages/{name} (terms, personal information, help). Its seed is the
// "account" section of data.json: the client ids it serves, the accounts (id, password, the
// customer of the "galrinor" section they belong to), the token and code lifetimes and the pages'
// texts. Tokens and codes live in memory. An id token is added to its customer's "authTokens" in
// the galrinor section (and its predecessor removed), so the Galrinor API takes it as the team token,
// and to the MLoca tokens for the account's "mlocaCustomerCd", so the MLoca API takes it too.
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer;

public sealed class AccountServer
{
	static readonly ConditionalWeakTable<ServerHost, AccountServer> servers = new ConditionalWeakTable<ServerHost, AccountServer>();

	sealed class Session
	{
		public string AccountId, CustomerCd, IdToken;
		public DateTime IdTokenExpiry;
	}

	sealed class AuthCode
	{
		public string AccountId, CustomerCd;
		public DateTime Expiry;
	}

	readonly object sync = new object();
	readonly ServerHost host;
	readonly JObject data;
	readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
	readonly Dictionary<string, AuthCode> codes = new Dictionary<string, AuthCode>();

	AccountServer(ServerHost host, JObject data)
	{
		this.host = host;
		this.data = data;
	}

	int TokenLifetime => (int?)data["tokenLifetime"] ?? 3600;

	/// <summary>The account server of a running host.</summary>
	public static AccountServer Of(ServerHost host) => servers.TryGetValue(host, out var s) ? s : null;

	/// <summary>The customer of a live id token this server issued; null for any other token.</summary>
	public string CustomerOf(string idToken)
	{
		lock (sync)
			return sessions.Values.FirstOrDefault(s => s.IdToken == idToken && s.IdTokenExpiry > DateTime.UtcNow)?.CustomerCd;
	}

	public static void Attach(ServerHost host, WebApplication app, int basePort)
	{
		var server = new AccountServer(host, host.Data["account"] as JObject ?? new JObject());
		servers.Add(host, server);
		var api = app.MapGroup("/account/api");

		api.MapPost("/v1.0/Token", async (HttpRequest r) =>
		{
			var body = await Body(r);
			return server.ForClient(body, () =>
			{
				var account = server.Accounts().FirstOrDefault(a => (string)a["id"] == (string)body["username"] && (string)a["password"] == (string)body["password"]);
				return account == null ? Error(401, "The account id or password is wrong.") : server.SignIn((string)account["id"], (string)account["customerCd"]);
			});
		});

		api.MapPost("/v1.0/Token/authcode", async (HttpRequest r) =>
		{
			var body = await Body(r);
			return server.ForClient(body, () =>
			{
				string key = (string)body["authCode"] ?? "";
				if (!server.codes.Remove(key, out var code) || code.Expiry <= DateTime.UtcNow)
					return Error(401, "The auth code is not valid.");
				return server.SignIn(code.AccountId, code.CustomerCd);
			});
		});

		api.MapPost("/v1.0/Token/refresh", async (HttpRequest r) =>
		{
			var body = await Body(r);
			return server.ForClient(body, () =>
			{
				if (!server.sessions.TryGetValue((string)body["refreshToken"] ?? "", out var session))
					return Error(401, "The refresh token is not valid.");
				server.NewIdToken(session);
				return Json(new JObject { ["IdToken"] = session.IdToken, ["ExpiresIn"] = server.TokenLifetime });
			});
		});

		api.MapPost("/v1.0/AuthCodes", async (HttpRequest r) =>
		{
			var body = await Body(r);
			string idToken = r.Headers.Authorization.ToString();
			lock (server.sync)
			{
				var session = server.sessions.Values.FirstOrDefault(s => s.IdToken == idToken && s.IdTokenExpiry > DateTime.UtcNow);
				if (session == null)
					return Error(401, "The id token is not valid.");
				if (!server.sessions.TryGetValue((string)body["refreshToken"] ?? "", out var own) || own.AccountId != session.AccountId)
					return Error(400, "The refresh token is not this account's.");
				string key;
				do key = RandomNumberGenerator.GetInt32(100000000).ToString("D8");
				while (server.codes.ContainsKey(key));
				var code = new AuthCode { AccountId = session.AccountId, CustomerCd = session.CustomerCd, Expiry = DateTime.UtcNow.AddSeconds((int?)server.data["authCodeLifetime"] ?? 600) };
				server.codes[key] = code;
				return Json(new JObject { ["authCode"] = key, ["expiration"] = code.Expiry.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz") });
			}
		});

		app.MapGet("/pages/{name}", (string name) =>
		{
			string text = (string)server.data["pages"]?[name];
			return text == null ? Results.NotFound() : Results.Text($"<html><body><p>{WebUtility.HtmlEncode(text)}</p></body></html>", "text/html", Encoding.UTF8);
		});
	}

	IEnumerable<JObject> Accounts() => (data["accounts"] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

	/// <summary>Runs a token call under the lock for a client id the seed lists; 400 for any other.</summary>
	IResult ForClient(JObject body, Func<IResult> call)
	{
		lock (sync)
		{
			bool known = (data["clientIds"] as JArray)?.Any(c => (string)c == (string)body["clientId"]) == true;
			return known ? call() : Error(400, "The client id is not known.");
		}
	}

	/// <summary>A new session (refresh token) with its first id token. Call under the lock.</summary>
	IResult SignIn(string accountId, string customerCd)
	{
		var session = new Session { AccountId = accountId, CustomerCd = customerCd };
		string refreshToken = NewToken();
		sessions[refreshToken] = session;
		NewIdToken(session);
		return Json(new JObject { ["IdToken"] = session.IdToken, ["RefreshToken"] = refreshToken, ["ExpiresIn"] = TokenLifetime });
	}

	/// <summary>Replaces the session's id token, here, in its customer's Galrinor team tokens and in its MLoca customer's tokens.</summary>
	void NewIdToken(Session session)
	{
		string old = session.IdToken;
		session.IdToken = NewToken();
		session.IdTokenExpiry = DateTime.UtcNow.AddSeconds(TokenLifetime);
		// The account's MLoca customer accepts the same id token.
		string mloca = (string)Accounts().FirstOrDefault(a => (string)a["id"] == session.AccountId)?["mlocaCustomerCd"];
		if (mloca != null && host.Data["mloca"]?["tokens"] is JObject mlocaTokens)
		{
			lock (host.Data["mloca"])
			{
				if (old != null)
					mlocaTokens.Remove(old);
				mlocaTokens[session.IdToken] = mloca;
			}
		}
		if (host.Data["galrinor"]?["customers"] is not JArray customers)
			return;
		lock (host.Data["galrinor"])
		{
			var customer = customers.OfType<JObject>().FirstOrDefault(c => (string)c["customerCd"] == session.CustomerCd);
			if (customer == null)
				return;
			var tokens = customer["authTokens"] as JArray ?? (JArray)(customer["authTokens"] = new JArray());
			tokens.Where(t => old != null && (string)t == old).ToList().ForEach(t => t.Remove());
			tokens.Add(session.IdToken);
		}
	}

	static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

	static async Task<JObject> Body(HttpRequest request)
	{
		string text = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
		try { return text.Trim().Length == 0 ? new JObject() : JObject.Parse(text); }
		catch (JsonException) { return new JObject(); }
	}

	static IResult Json(JObject o) => Results.Text(o.ToString(), "application/json", Encoding.UTF8);

	static IResult Error(int status, string message) =>
		Results.Text(new JObject { ["message"] = message }.ToString(), "application/json", Encoding.UTF8, status);
}
