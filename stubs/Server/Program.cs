// Stand-in for every server the app talks to (Galrinor web API, PTT session server and voice
// relay, MLoca API and MGate, chat API, the app's update package), on 127.0.0.1, with its own
// in-memory state seeded from data.json. Each server is a module of its own file; each adds its
// routes and sockets here.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace StubServer;

public sealed class ServerHost : IAsyncDisposable
{
	readonly WebApplication app;
	readonly List<IDisposable> sockets = new List<IDisposable>();
	readonly Dictionary<string, int> ports = new Dictionary<string, int>();

	ServerHost(WebApplication app, JObject data)
	{
		this.app = app;
		Data = data;
	}

	/// <summary>The seed data: users, groups, licences, mobiles.</summary>
	public JObject Data { get; }

	/// <summary>http://127.0.0.1:port, the base of every web API.</summary>
	public Uri BaseUri { get; private set; }

	/// <summary>The port a module bound, by its name (e.g. "session", "voice", "mgate").</summary>
	public int Port(string name) => ports[name];

	internal void AddSocket(string name, int port, IDisposable socket)
	{
		ports[name] = port;
		sockets.Add(socket);
	}

	/// <summary>
	/// Starts every module. Port 0 takes free ports (tests); the program itself takes fixed ones.
	/// </summary>
	public static async Task<ServerHost> StartAsync(string dataFile = null, int httpPort = 0, int basePort = 0)
	{
		dataFile ??= Path.Combine(AppContext.BaseDirectory, "data.json");
		var builder = WebApplication.CreateBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls($"http://127.0.0.1:{httpPort}");
		var host = new ServerHost(builder.Build(), JObject.Parse(File.ReadAllText(dataFile)));
		host.app.UseWebSockets();
		foreach (var attach in Modules)
			attach(host, host.app, basePort);
		await host.app.StartAsync();
		var address = host.app.Urls.First();
		host.BaseUri = new Uri(address);
		return host;
	}

	/// <summary>Each server: routes on the web app, sockets from basePort + its offset.</summary>
	static readonly Action<ServerHost, WebApplication, int>[] Modules =
	{
		MLocaServer.Attach,
		SessionServer.Attach,
		GalrinorApi.Attach,
		ChatServer.Attach,
		AccountServer.Attach,
		FirehoseServer.Attach,
		AppPackageServer.Attach,
	};

	public async ValueTask DisposeAsync()
	{
		foreach (var s in sockets)
			s.Dispose();
		await app.StopAsync();
		await app.DisposeAsync();
	}

	public static async Task Main(string[] args)
	{
		int http = args.Length > 0 ? int.Parse(args[0]) : 5080;
		await using var host = await StartAsync(httpPort: http, basePort: http + 1);
		Console.WriteLine($"stub server on {host.BaseUri}");
		await host.app.WaitForShutdownAsync();
	}
}
