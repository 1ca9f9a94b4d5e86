using System.Diagnostics;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using StubServer;
using static Galrinor.Tests.UserAgentTests;

namespace Galrinor.Tests;

/// <summary>
/// The app as the README starts it: stubs/AndroidHost runs the app head in its own process,
/// pointed at a stub server of the test's, and is driven through its standard input; the screen is
/// what it prints. The licence stand-in grants none: the tests begin behind the licence with the
/// handset's storage and the server's data as an activation leaves them. Handset 101 of the
/// test's own process plays the other side.
/// </summary>
[Collection("EventLogger")]
public class StartTests
{
	static readonly TimeSpan Wait = TimeSpan.FromSeconds(40);

	/// <summary>The host program and the lines it printed.</summary>
	internal sealed class App : IDisposable
	{
		readonly Process process;
		readonly List<string> lines = new List<string>();
		int seen;

		public App(string server, params (string name, string value)[] env)
		{
			var bin = AppContext.BaseDirectory.Replace("tests/Galrinor.Tests", "stubs/AndroidHost");
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = TestHost.NewFolder("host") };
			start.ArgumentList.Add(Path.Combine(bin, "AndroidHost.dll"));
			start.ArgumentList.Add(server);
			start.Environment["ANDROID_APP_DATA"] = start.WorkingDirectory;
			foreach (var (name, value) in env)
				start.Environment[name] = value;
			process = Process.Start(start);
			process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
			process.BeginOutputReadLine();
		}

		public void Send(params string[] steps)
		{
			foreach (var step in steps)
				process.StandardInput.WriteLine(step);
			process.StandardInput.Flush();
		}

		/// <summary>Waits for a screen, after the last one seen, of that page showing that text (asking for the screen meanwhile).</summary>
		public Task SeenAsync(string page, string text) => UntilAsync($"no {page} with '{text}'", true, () =>
		{
			for (int i = seen; i < lines.Count; i++)
			{
				if (lines[i] == "== " + page && lines.Skip(i + 1).TakeWhile(l => !l.StartsWith("== ")).Any(l => l.Contains(text)))
				{
					seen = i + 1;
					return true;
				}
			}
			return false;
		});

		/// <summary>The lines printed so far.</summary>
		public string[] Lines { get { lock (lines) return lines.ToArray(); } }

		/// <summary>Waits until that many lines printed since the start hold the text.</summary>
		public Task NotedAsync(string text, int times = 1) => UntilAsync($"not {times} '{text}'", false, () => lines.Count(l => l.Contains(text)) >= times);

		async Task UntilAsync(string what, bool show, Func<bool> done)
		{
			var until = DateTime.Now + Wait;
			for (int round = 1; ; round++)
			{
				lock (lines)
				{
					if (done())
						return;
					Assert.True(DateTime.Now < until, what + " in:\n" + string.Join("\n", lines.Skip(Math.Max(0, lines.Count - 40))));
				}
				if (show && round % 20 == 0)
					Send("show");
				await Task.Delay(100);
			}
		}

		/// <summary>The host's default IMEI: the app's device is IMEI:&lt;imei&gt;.</summary>
		public const string Imei = "358240051111128";

		/// <summary>
		/// A handset behind the licence of agent 102: its storage holds what App's licence handling
		/// stores after an activation (StartupBase.OnLicenseActivated, AppHandy's UI version), with
		/// the refresh token of the test's own sign-in on the account API, and the server's data
		/// binds its device to the agent and its MLoca mobile.
		/// </summary>
		public static async Task<string> LicensedStorageAsync(ServerHost server, string folder = null)
		{
			folder ??= TestHost.NewFolder("host");
			TestHost.Bind(server, 102, "IMEI:" + Imei);
			using var http = new HttpClient();
			var account = server.Data["account"];
			var signIn = new JObject { ["username"] = "admin@c001", ["password"] = "c001-password", ["clientId"] = account["clientIds"][0] };
			var token = JObject.Parse(await (await http.PostAsync(new Uri(server.BaseUri, "account/api/v1.0/Token"), new StringContent(signIn.ToString(), Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());
			var prefs = Path.Combine(folder, "shared_prefs");
			Directory.CreateDirectory(prefs);
			File.WriteAllText(Path.Combine(prefs, "preferences.json"), new JObject
			{
				["customercd_key"] = "C001", ["useragentcd_key"] = "102", ["useragenttype_key"] = "0", ["uatype_key"] = "0",
				["ChatUserId_key"] = "GALRINOR-2-us", ["MlocaMobileId_key"] = "100002", ["MlocaLicensed_key"] = "True", ["UiVersion_key"] = "2",
				["UsageRegion_key"] = "1", // the US region, chosen on the licence screen: the chat ids end in -us
			}.ToString());
			File.WriteAllText(Path.Combine(prefs, "AndroidHost.securestorage.json"), new JObject { ["mcaccount_refresh_token_key"] = token["RefreshToken"] }.ToString());
			return folder;
		}

		/// <summary>The app on a handset behind the licence, at its main view.</summary>
		public static async Task<App> LicensedAsync(ServerHost server, params (string name, string value)[] env)
		{
			var app = new App(server.BaseUri.ToString(), env.Prepend(("ANDROID_APP_DATA", await LicensedStorageAsync(server))).ToArray());
			await app.SeenAsync("Galrinor.Screens.StartupPage", "My Galrinor no");
			return app;
		}

		public void Dispose()
		{
			try
			{
				Send("quit");
				if (!process.WaitForExit(5000))
					process.Kill(true);
			}
			catch (InvalidOperationException)
			{
			}
		}
	}

	[Fact]
	public async Task TheLicenceScreenRefusesTheActivationWithItsMessagesAndOpensItsMenu()
	{
		await using var server = await ServerHost.StartAsync();
		using var app = new App(server.BaseUri.ToString());
		await app.SeenAsync("Galrinor.Screens.StartupPage", "Get license");
		// An empty account id is refused before any call; a wrong password by the account API; the
		// data file's account by the licence API, which grants none.
		app.Send("text 2 c001-password", "text 3 102", "tap Get license");
		await app.SeenAsync("Galrinor.Screens.StartupPage", "[toast] Account ID error.");
		app.Send("text 1 admin@c001", "text 2 wrong", "tap Get license");
		await app.SeenAsync("Galrinor.Screens.StartupPage", "[toast] License activation error account ID.");
		app.Send("text 2 c001-password", "tap Get license");
		await app.SeenAsync("Galrinor.Screens.StartupPage", "[toast] License activation error license count.");
		// A tap on the auth code's label opens the licence screen's menu: its row names the screen's
		// update check and switches it.
		app.Send("tap Switch auth code", "tap Auth code");
		await app.SeenAsync("Galrinor.Screens.StartupPage", "- Submenu update check soon");
		app.Send("ok");
		await app.SeenAsync("Galrinor.Screens.StartupPage", "- Submenu update check disabled");
	}

	[Fact]
	public async Task BehindTheLicenceTheMainViewCallsTheGroupWithPtt()
	{
		await using var server = await ServerHost.StartAsync();
		var other = Setup(CrossGalrinor.Current, server, "device-101", 101);
		try
		{
			await LoggedInAsync(other);
			var started = Next<TalkStartedEventArgs>();
			other.TalkingStarted += (s, e) => started.TrySetResult(e);
			var heard = Next<bool>();
			other.SpeakerChanged += (s, e) => { if (e.No == "102") heard.TrySetResult(true); };
			using var app = await App.LicensedAsync(server);
			await app.NotedAsync("[service] ForegroundService started");
			// The destinations come with the app setting; the third is the group one, and 1 then
			// PTT calls group 1.
			await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
			app.Send("right", "right", "right", "1", "pttdown");
			await app.SeenAsync("Galrinor.Screens.Handy.TalkingPage", "GR 1");
			Assert.Equal("1", (await Within(started)).Peer.No);
			// The held key opens the microphone: the other handset hears 102.
			await app.SeenAsync("Galrinor.Screens.Handy.TalkingPage", "Speaking");
			await Within(heard);
			app.Send("pttup", "end");
			await app.SeenAsync("Galrinor.Screens.StartupPage", "My Galrinor no");
			app.Send("menu", "ok");
			await app.SeenAsync("Galrinor.Screens.SettingsPage", "Audio setting");
		}
		finally
		{
			((IDisposable)other).Dispose();
		}
	}

	[Fact]
	public async Task ASettingsPageStoresItsValueThroughSettingsAndItReadsBackOnTheNextStart()
	{
		await using var server = await ServerHost.StartAsync();
		var data = await App.LicensedStorageAsync(server);
		// Settings row 14 is the emergency setting page.
		var emergency = new[] { "menu", "ok" }.Concat(Enumerable.Repeat("down", 13)).Append("ok").ToArray();
		using (var app = new App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data)))
		{
			await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
			app.Send(emergency);
			await app.SeenAsync("Galrinor.Screens.EmergencySettingPage", "[x] Emergency icon enable");
			app.Send("tap Emergency icon enable");
			await app.SeenAsync("Galrinor.Screens.EmergencySettingPage", "[ ] Emergency icon enable");
		}
		// The same handset's storage, straight to the main view.
		using var again = new App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data));
		await again.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
		again.Send(emergency);
		await again.SeenAsync("Galrinor.Screens.EmergencySettingPage", "[ ] Emergency icon enable");
	}

	[Fact]
	public async Task TheForegroundServiceStartsWithTheLicenceAndAReleaseTheServerDoesNotKnowDropsIt()
	{
		await using var server = await ServerHost.StartAsync();
		var data = await App.LicensedStorageAsync(server);
		using (var app = new App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data)))
		{
			await app.NotedAsync("[service] ForegroundService started");
			await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
			// Settings row 16, maintenance, asks for the app setting's password.
			app.Send(new[] { "menu", "ok" }.Concat(Enumerable.Repeat("down", 15)).Append("ok").ToArray());
			await app.SeenAsync("Galrinor.Screens.SettingsPage", "[dialog] <1: >");
			app.Send("text 1 12345678", "tap OK");
			await app.SeenAsync("Galrinor.Screens.MaintePage", "License deactivate");
			app.Send("down", "down", "ok");
			await app.SeenAsync("Galrinor.Screens.MaintePage", "[dialog] [Yes]");
			// The licence API knows no licence to release (licenseNotFound): the app drops its own
			// and closes.
			app.Send("tap Yes");
			await app.NotedAsync("[service] ForegroundService stopped");
			await app.NotedAsync("[toast] App closing.");
		}
		using var again = new App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data));
		await again.SeenAsync("Galrinor.Screens.StartupPage", "Get license");
	}

	[Fact]
	public async Task APttBroadcastInTheBackgroundBringsTheAppBackAndCallsWithIt()
	{
		await using var server = await ServerHost.StartAsync();
		// Brought back, the main view refreshes its destinations as the app resumes (before the
		// PTT start reaches it): PTT calls the first, the operator console.
		var console = Setup(CrossGalrinor.Current, server, "device-900", 900);
		try
		{
			await LoggedInAsync(console);
			using var app = await App.LicensedAsync(server);
			await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
			// (The handset logs in to the session server meanwhile.) In the background the PTT
			// key goes to the launcher: only the broadcast calls.
			app.Send("wait 5", "home", "pttdown", "wait 2", "pttup", "broadcast android.intent.action.PTT.down");
			await app.NotedAsync("[activity] MainActivity back");
			await app.SeenAsync("Galrinor.Screens.Handy.TalkingPage", "Talk mode operator");
			Assert.DoesNotContain("== Galrinor.Screens.Handy.TalkingPage", app.Lines.TakeWhile(l => l != "[activity] MainActivity back"));
		}
		finally
		{
			((IDisposable)console).Dispose();
		}
	}

	[Fact]
	public async Task AnIndividualCallShowsItsDialogTheCallKeyAcceptsItAndTheEndKeyRejectsTheNext()
	{
		Environment.SetEnvironmentVariable("ANDROID_MIC_WAV", VoiceTests.ToneWav());
		var speaker = Path.Combine(TestHost.NewFolder("speaker"), "speaker.wav");
		await using var server = await ServerHost.StartAsync();
		var other = Setup(CrossGalrinor.Current, server, "device-101", 101);
		try
		{
			await LoggedInAsync(other);
			using var app = await App.LicensedAsync(server, ("ANDROID_SPEAKER_WAV", speaker));
			// The handset logs in to the session server after its main view shows: 101 calls until
			// the call rings there rather than ending as not registered.
			for (var tries = 1; ; tries++)
			{
				var rings = Next<bool>();
				EventHandler<TalkStartedEventArgs> started = (s, e) => rings.TrySetResult(true);
				EventHandler<TalkEndEventArgs> refused = (s, e) => rings.TrySetResult(false);
				other.TalkingStarted += started;
				other.TalkingEnded += refused;
				other.Call(new Peer("102") { Mode = TsuuwaModes.Personal });
				var rang = await Within(rings);
				other.TalkingStarted -= started;
				other.TalkingEnded -= refused;
				if (rang)
					break;
				Assert.True(tries < 20, "the handset never took the call");
				await Task.Delay(1000);
			}
			await app.SeenAsync("Galrinor.Screens.StartupPage", "[dialog] (101)");
			app.Send("call");
			await app.SeenAsync("Galrinor.Screens.Handy.TalkingPage", "Talk mode personal");
			// The handset opens its microphone on an individual call; a PTT press hands the talk
			// over, and 101's voice sounds in its speaker.
			app.Send("ptt");
			other.MicrophoneOn = true;
			var until = DateTime.Now + TimeSpan.FromSeconds(20);
			while (VoiceTests.Peak(speaker) < 0.2)
			{
				Assert.True(DateTime.Now < until, "the handset's speaker stayed silent");
				await Task.Delay(100);
			}
			other.MicrophoneOn = false;
			// The dialog's activity has finished: the app goes on under it.
			app.Send("end");
			await app.SeenAsync("Galrinor.Screens.StartupPage", "My Galrinor no");

			var ended = Next<bool>();
			other.TalkingEnded += (s, e) => ended.TrySetResult(true);
			other.Call(new Peer("102") { Mode = TsuuwaModes.Personal });
			await app.SeenAsync("Galrinor.Screens.StartupPage", "[dialog] (101)");
			app.Send("end");
			await Within(ended);
		}
		finally
		{
			((IDisposable)other).Dispose();
			Environment.SetEnvironmentVariable("ANDROID_MIC_WAV", null);
		}
	}

	[Fact]
	public async Task ABatteryBroadcastReachesTheReceiverTheForegroundServiceRegisters()
	{
		await using var server = await ServerHost.StartAsync();
		var data = await App.LicensedStorageAsync(server);
		using var app = new App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data));
		await app.NotedAsync("[service] ForegroundService started");
		app.Send("broadcast android.intent.action.BATTERY_CHANGED level=37");
		// The receiver writes the battery's state into the app's event log, which the shutdown
		// broadcast flushes.
		var until = DateTime.Now + TimeSpan.FromSeconds(40);
		static bool Logged(string log)
		{
			using var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			return reader.ReadToEnd().Split('\n').Any(l => l.Contains("\"c_battery_info\":{") && l.Contains("\"level\":37,"));
		}
		while (!Directory.GetFiles(data, "*.log", SearchOption.AllDirectories).Any(Logged))
		{
			Assert.True(DateTime.Now < until, "no battery level 37 in the event log");
			app.Send("broadcast android.intent.action.ACTION_SHUTDOWN");
			await Task.Delay(1000);
		}
	}

	[Fact]
	public async Task ThePttAccessoryCallsAndOnTheTalkScreenOpensTheMicrophoneWhileHeld()
	{
		await using var server = await ServerHost.StartAsync();
		using var app = await App.LicensedAsync(server);
		await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
		// The accessory's press reaches the main view as a mic press: group 1 is called.
		app.Send("right", "right", "right", "1", "accessory down", "accessory up");
		await app.SeenAsync("Galrinor.Screens.Handy.TalkingPage", "GR 1");
		app.Send("accessory down");
		await app.SeenAsync("Galrinor.Screens.Handy.TalkingPage", "Speaking");
		app.Send("accessory up");
		await app.SeenAsync("Galrinor.Screens.Handy.TalkingPage", "Listening");
	}

	[Fact]
	public async Task TheBusinessStateButtonUploadsTheStateChosenFromItsList()
	{
		await using var server = await ServerHost.StartAsync();
		var data = await App.LicensedStorageAsync(server);
		using var app = new App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data));
		// The MLoca licence check finds the handset's mobile (100002, bound to the host's device).
		await app.NotedAsync("/v1/Mobile/Device?deviceId=IMEI:");
		// * picks the business-state button and ok opens its list; the second state is uploaded
		// and the button shows the state read back from the server.
		app.Send("wait 1", "*", "ok", "down", "ok");
		await app.SeenAsync("Galrinor.Screens.StartupPage", "[Moving]");
		Assert.Equal(2, (int)server.Data["mloca"]["mobiles"].First(m => (string)m["mobileID"] == "100002")["buttonState"]);
		// MLoca's database is the handset's own, in its documents folder (the app's files folder).
		Assert.True(File.Exists(Path.Combine(data, "files", "Mloca")));
	}

	[Fact]
	public async Task TheEventLogReachesTheFirehoseStreamWhenItIsFlushed()
	{
		await using var server = await ServerHost.StartAsync();
		// With the licence's region Japan (the licence screen stores it) the app's event log goes to
		// Firehose too; the shutdown broadcast flushes it.
		var data = await App.LicensedStorageAsync(server);
		var prefs = Path.Combine(data, "shared_prefs", "preferences.json");
		var stored = JObject.Parse(File.ReadAllText(prefs));
		stored["UsageRegion_key"] = "0";
		File.WriteAllText(prefs, stored.ToString());
		using var app = new App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data));
		await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
		app.Send("broadcast android.intent.action.ACTION_SHUTDOWN");
		using var http = new HttpClient();
		var until = DateTime.Now + Wait;
		string stream;
		while (!(stream = await http.GetStringAsync(new Uri(server.BaseUri, "firehose/logging-s3-imesh"))).Contains("c_app_start") || !stream.Contains("音声の初期データロードの終了"))
		{
			Assert.True(DateTime.Now < until, "no app start event and voice data load in the stream");
			await Task.Delay(500);
		}
		// The voice master data (agents, groups, the agent's group) loads.
		Assert.DoesNotContain("音声のマスタデータ取得に失敗しました", stream);
	}

	[Fact]
	public async Task TheDisplayNameDialogRegistersTheNameOnTheServerAndRefusesAnEmptyOne()
	{
		await using var server = await ServerHost.StartAsync();
		using var app = await App.LicensedAsync(server);
		app.Send("menu", "ok", "tap Display name setting");
		await app.SeenAsync("Galrinor.Screens.OkCancelDialogPage", "Now display name:Car 102");
		app.Send("text 1 ", "tap Register");
		await app.SeenAsync("Galrinor.Screens.OkCancelDialogPage", "[toast] Display name setting invalid display name.");
		app.Send("text 1 Van 9", "tap Register");
		await app.SeenAsync("Galrinor.Screens.SettingsPage", "Display name setting");
		Assert.Equal("Van 9", (string)server.Data["galrinor"]["customers"][0]["userAgents"].First(u => (int)u["cd"] == 102)["name"]);
	}

	[Fact]
	public async Task ARefusedRefreshAsksForTheLoginWhoseTokenTheNextStartUses()
	{
		var first = await ServerHost.StartAsync();
		// Id tokens live a second: the app refreshes them on its next call.
		first.Data["account"]["tokenLifetime"] = 1;
		var data = await App.LicensedStorageAsync(first);
		ServerHost server;
		using (var app = new App(first.BaseUri.ToString(), ("ANDROID_APP_DATA", data)))
		{
			await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
			// The account API starts again and knows the handset's refresh token no more: the
			// refresh is refused and the Login view asks for the account.
			await first.DisposeAsync();
			server = await ServerHost.StartAsync(httpPort: first.BaseUri.Port);
			TestHost.Bind(server, 102, "IMEI:" + App.Imei);
			await app.SeenAsync("Galrinor.Screens.StartupPage", "Account ID");
			app.Send("text 1 admin@c001", "text 2 c001-password", "tap Login");
		}
		await using (server)
		{
			using var again = new App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data));
			await again.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
		}
	}

	[Fact]
	public async Task ABootBroadcastStartsTheLauncherAgain()
	{
		await using var server = await ServerHost.StartAsync();
		using var app = new App(server.BaseUri.ToString());
		await app.SeenAsync("Galrinor.Screens.StartupPage", "Get license");
		app.Send("broadcast android.intent.action.BOOT_COMPLETED");
		await app.NotedAsync("[activity] SplashActivity", 2);
	}

	[Fact]
	public async Task SosPostsTheMapLinkSoundsTheAlarmAndSendsThePositionToMGateAndSosOffPostsTheRelease()
	{
		await using var server = await ServerHost.StartAsync();
		var speaker = Path.Combine(TestHost.NewFolder("sos"), "speaker.wav");
		// The handset's culture writes a decimal comma; the map link keeps its points.
		using var app = await App.LicensedAsync(server, ("ANDROID_LOCATION", "35.681,139.767"), ("ANDROID_SPEAKER_WAV", speaker), ("LC_ALL", "de_DE.UTF-8"));
		// The app setting asks for the SOS message to every user's channel.
		await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
		app.Send("sos");
		using var http = new HttpClient { BaseAddress = new Uri(server.BaseUri, "chat/api/") };
		http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "test");
		async Task<string> PostsAsync()
		{
			var found = "";
			foreach (var channel in JArray.Parse(await http.GetStringAsync("channels?userId=GALRINOR-2-us")))
			{
				var body = new StringContent(new JObject { ["channelId"] = channel["ChannelId"] }.ToString(), Encoding.UTF8, "application/json");
				found += await (await http.PostAsync("posts/search?userId=GALRINOR-2-us", body)).Content.ReadAsStringAsync();
			}
			return found;
		}
		async Task UntilAsync(Func<Task<string>> missing)
		{
			var until = DateTime.Now + Wait;
			for (string what; (what = await missing()) != null; await Task.Delay(500))
				Assert.True(DateTime.Now < until, what);
		}

		// The MGate frames carry the handset's position.
		await UntilAsync(async () =>
		{
			var posts = await PostsAsync();
			var state = MLocaServer.Of(server).LastState("100002");
			return !posts.Contains("SOS") || !posts.Contains("maps/search/?api=1&query=35.681,139.767") ? "no SOS post"
				: !File.Exists(speaker) || new FileInfo(speaker).Length <= 44 ? "no alarm"
				: state == null || ((double)state["lat"], (double)state["lng"]) != (35.681, 139.767) ? $"MGate state {state}" : null;
		});
		app.Send("sos");
		await UntilAsync(async () => (await PostsAsync()).Contains("SOS released by [102] Car 102") ? null : "no release post");
	}

	[Fact]
	public async Task ADirectChatShowsTheSendersName()
	{
		await using var server = await ServerHost.StartAsync();
		using var app = await App.LicensedAsync(server);
		await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
		// The individual destination 101, then its chat (the function button after the state's).
		app.Send("right", "right", "1", "0", "1");
		await app.SeenAsync("Galrinor.Screens.StartupPage", "Base 101");
		app.Send("*", "ok");
		await app.SeenAsync("Galrinor.Screens.Handy.ChatTalkPage", "Base 101");
		// 101 posts into the direct channel of the two.
		using var http = new HttpClient { BaseAddress = new Uri(server.BaseUri, "chat/api/") };
		http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", "test");
		async Task<JObject> PostAsync(string path, JObject body) =>
			JObject.Parse(await (await http.PostAsync(path, new StringContent(body.ToString(), Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());
		var channel = await PostAsync("channels", new JObject { ["ChannelType"] = "D", ["MemberIds"] = new JArray("GALRINOR-1-us", "GALRINOR-2-us") });
		await PostAsync("posts", new JObject { ["ChannelId"] = channel["ChannelId"], ["UserId"] = "GALRINOR-1-us", ["Text"] = "hello from 101" });
		await app.SeenAsync("Galrinor.Screens.Handy.ChatTalkPage", "- Base 101 | hello from 101");
		// Shown on the chat screen, 101's post is marked read by the handset's chat user.
		for (var until = DateTime.Now + Wait; ; await Task.Delay(500))
		{
			var read = await http.PostAsync("posts/readcounts?userId=GALRINOR-1-us", new StringContent(new JObject { ["channelId"] = channel["ChannelId"] }.ToString(), Encoding.UTF8, "application/json"));
			if ((int)JArray.Parse(await read.Content.ReadAsStringAsync())[0]["ReadUserNum"] == 1)
				break;
			Assert.True(DateTime.Now < until, "101's post is not read");
		}
	}

	[Fact]
	public async Task TheUpdatePageAnswersLatestAndHandsANewerPackageToTheUpdater()
	{
		await using var server = await ServerHost.StartAsync();
		using var app = await App.LicensedAsync(server);
		await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
		// Settings row 18, the update page; its first row updates the app.
		app.Send(new[] { "menu", "ok" }.Concat(Enumerable.Repeat("down", 17)).Append("ok").ToArray());
		await app.SeenAsync("Galrinor.Screens.UpdatePage", "Update application menu");
		// The server's package is the app's version, then a newer one: downloaded, unzipped and
		// checked, it goes to the updater activity, which installs it after its countdown.
		app.Send("ok");
		await app.SeenAsync("Galrinor.Screens.UpdatePage", "[toast] App update skip same version.");
		lock (server.Data["appPackage"])
			server.Data["appPackage"]["versionCode"] = 2;
		app.Send("ok");
		await app.SeenAsync("Galrinor.Screens.UpdatePage", "[toast] App update verification start.");
		await app.NotedAsync("[activity] AutoAppUpdaterActivity");
		await app.SeenAsync("Galrinor.Screens.UpdatePage", "[dialog] The app is updated");
	}
}
