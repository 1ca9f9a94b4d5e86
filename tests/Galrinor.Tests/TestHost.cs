using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using StubServer;

namespace Galrinor.Tests;

/// <summary>
/// The handset's private storage for the whole test run: a fresh folder, before any test runs.
/// </summary>
static class TestHost
{
	public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "galrinor-tests-" + Environment.ProcessId);

	[ModuleInitializer]
	internal static void Init()
	{
		Environment.SetEnvironmentVariable("ANDROID_APP_DATA", DataRoot);
		// The stub servers and several handsets share this process's thread pool, and the agents
		// block pool threads (e.g. 1 s of STUN waits): on 2 cores the relay's answer could wait
		// for a thread longer than that. Threads up to this count start without delay.
		ThreadPool.SetMinThreads(32, 32);
	}

	public static string NewFolder(string name)
	{
		var path = Path.Combine(DataRoot, name + "-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		return path;
	}

	/// <summary>
	/// The test's own server state, as an activation would leave it: the device bound to agent cd
	/// and to the agent's MLoca mobile. The licence stand-in grants none: tests begin behind it.
	/// </summary>
	public static void Bind(ServerHost server, ushort cd, string deviceId)
	{
		var ua = server.Data["galrinor"]["customers"][0]["userAgents"].First(u => (int)u["cd"] == cd);
		ua["deviceId"] = deviceId;
		var mobile = server.Data["mloca"]["mobiles"].FirstOrDefault(m => (string)m["mobileID"] == (string)ua["mlocaMobileId"]);
		if (mobile != null)
			mobile["deviceId"] = deviceId;
	}
}
