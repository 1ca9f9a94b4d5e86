using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Plugin.Galrinor;
using Plugin.Galrinor.Audio;
using Plugin.Galrinor.Models;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using StubServer;

namespace Galrinor.Tests;

/// <summary>
/// The live call and the directory through the user agent that CrossGalrinor.Setup returns, as the
/// app builds it, against the stub servers; a second GalrinorImplementation plays a second
/// handset. The agents log through EventLogger and PMonLog: one collection with the logging tests.
/// </summary>
[Collection("EventLogger")]
public class UserAgentTests
{
	static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

	class Conf : IConfiguration
	{
		readonly string baseUri;
		public Conf(string baseUri) { this.baseUri = baseUri; }
		public string GetGalrinorApiBaseUri() => baseUri;
		public bool? GetBattryProtectionEnabled() => null;
		public IConfiguration.MultiProfileSimInfo GetMultiProfileSimInfo() => null;
	}

	class TeamAuth : IGalrinorTeamAuth
	{
		public string GetToken() => "c001-team-token";
	}

	/// <summary>
	/// A handset whose device the test's server data binds to its agent unless told otherwise (only
	/// an agent that holds a licence logs in).
	/// </summary>
	internal static IUserAgent Setup(IGalrinor galrinor, ServerHost host, string deviceId, ushort cd, bool licensed = true)
	{
		if (licensed)
			TestHost.Bind(host, cd, deviceId);
		return Setup(galrinor, host.BaseUri + "galrinor/api", deviceId, cd);
	}

	/// <summary>
	/// A handset: its own storage (talk logs, recordings), set up as the app does with the session
	/// server left unset (0.0.0.0), so that the server info of the web API names it.
	/// </summary>
	internal static IUserAgent Setup(IGalrinor galrinor, string baseUri, string deviceId, ushort cd, Plugin.Galrinor.Net.IPEndPoint sessionServer = null, int keepalive = 10)
	{
		galrinor.Initialize(new Conf(baseUri), deviceId);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TestHost.NewFolder("config-" + cd));
		var ua = galrinor.Setup(new TeamAuth(), "C001", cd, UATypes.Mobile, null, sessionServer ?? new Plugin.Galrinor.Net.IPEndPoint("0.0.0.0", 40000),
			SendVoicePacketFormatVersion.Fmt3, false, "1.0", keepalive, new AudioSetting(), false);
		ua.AudioRecordFileStoragePath = TestHost.NewFolder("rec-" + cd);
		return ua;
	}

	internal static async Task<T> Within<T>(TaskCompletionSource<T> tcs)
	{
		var done = await Task.WhenAny(tcs.Task, Task.Delay(Wait));
		Assert.True(done == tcs.Task, "timed out");
		return await tcs.Task;
	}

	internal static TaskCompletionSource<T> Next<T>() => new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

	/// <summary>Connected and logged in: the server answers the reject-list query only after the login.</summary>
	internal static async Task LoggedInAsync(IUserAgent ua)
	{
		var until = DateTime.Now + Wait;
		while (ua.GetServerStatus().SessionServerConnectionStatus != SessionServerConnectionStatus.Connected)
		{
			Assert.True(DateTime.Now < until, "not connected");
			await Task.Delay(50);
		}
		Assert.Empty(await Task.Run(() => ua.GetCallRejectList()));
	}

	[Fact]
	public async Task GroupCallReachesTheMemberAndBothKeepTheTalkWithItsRecording()
	{
		await using var host = await ServerHost.StartAsync();
		var servers = new List<SessionServerChangedEventArgs>();
		var a = Setup(CrossGalrinor.Current, host, "device-101", 101);
		a.SessionServerChanged += (s, e) => servers.Add(e);
		var b = Setup(new GalrinorImplementation(), host, "device-102", 102);
		try
		{
			await LoggedInAsync(a);
			await LoggedInAsync(b);
			Assert.Equal(GalrinorTalkStatus.None, a.TalkStatus);

			var incoming = Next<Peer>();
			var startedA = Next<TalkStartedEventArgs>();
			var startedB = Next<TalkStartedEventArgs>();
			var endedA = Next<TalkEndEventArgs>();
			var endedB = Next<TalkEndEventArgs>();
			b.CallIncoming += (s, e) => incoming.TrySetResult(e.Peer);
			a.TalkingStarted += (s, e) => startedA.TrySetResult(e);
			b.TalkingStarted += (s, e) => startedB.TrySetResult(e);
			a.TalkingEnded += (s, e) => endedA.TrySetResult(e);
			b.TalkingEnded += (s, e) => endedB.TrySetResult(e);

			// As the main view places a group number; the talk and its log are a group's.
			a.Call(new Peer("1") { Mode = TsuuwaModes.Simultaneous });

			var offered = await Within(incoming);
			Assert.Equal((TsuuwaModes.Group, "1", "101"), (offered.Mode, offered.No, offered.FromNo));
			var talkA = await Within(startedA);
			var talkB = await Within(startedB);
			Assert.Equal((TsuuwaModes.Group, "1", (ushort)101), (talkA.Peer.Mode, talkA.Peer.No, talkA.UACCd));
			Assert.Equal((TsuuwaModes.Group, "1", (ushort)101), (talkB.Peer.Mode, talkB.Peer.No, talkB.UACCd));
			Assert.Equal(GalrinorTalkStatus.Talking, b.TalkStatus);
			Assert.Equal("1", b.CurrentPeer.No);

			a.EndTalk();

			var endA = await Within(endedA);
			var endB = await Within(endedB);
			Assert.Null(endA.FailReason);
			Assert.Equal(GalrinorTalkStatus.None, b.TalkStatus);
			foreach (var (ua, end, kbn) in new[] { (a, endA, HacchakuKbns.Hacsshin), (b, endB, HacchakuKbns.Chakushin) })
			{
				var log = Assert.Single(ua.TalkLogs);
				Assert.Equal((kbn, TsuuwaModes.Group, "1", true, true), (log.HacchakuKbn, log.Mode, log.No, log.IsSuccess, log.Responded));
				Assert.Equal(end.AudioFile, log.AudioFile);
				// The talk is recorded into a WAV file of the agent's storage.
				Assert.StartsWith(ua.AudioRecordFileStoragePath, end.AudioFile);
				Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(end.AudioFile), 0, 4));
			}
			Assert.Empty(b.GetMissedCallTalkLog());
			// The server named the session server; the call key calls the group again.
			Assert.Equal(host.Port("session"), Assert.Single(servers).Endpoint.Port);
			var again = a.GetDefaultPeer(new CallSetting { CallMode = CallSettingMode.CallTo });
			Assert.Equal((TsuuwaModes.Group, "1"), (again.Mode, again.No));
		}
		finally
		{
			((IDisposable)a).Dispose();
			((IDisposable)b).Dispose();
		}
	}

	class CallSetting : ICallSetting
	{
		public CallSettingMode CallMode { get; set; }
		public CallFixedSettingType CallFixedType { get; set; }
		public string CallFixedNum { get; set; }
		public int MainGroupCd { get; set; }
	}

	[Fact]
	public async Task IndividualCallsWaitForTheAnswerAndEndAsMissedOrRefused()
	{
		await using var host = await ServerHost.StartAsync();
		var a = Setup(CrossGalrinor.Current, host, "device-101", 101);
		var b = Setup(new GalrinorImplementation(), host, "device-102", 102);
		try
		{
			await LoggedInAsync(a);
			await LoggedInAsync(b);
			var incoming = Next<Peer>();
			var startedB = false;
			var endedA = Next<TalkEndEventArgs>();
			var endedB = Next<TalkEndEventArgs>();
			var missed = Next<bool>();
			b.CallIncoming += (s, e) => incoming.TrySetResult(e.Peer);
			b.TalkingStarted += (s, e) => startedB = true;
			b.TalkingEnded += (s, e) => endedB.TrySetResult(e);
			b.MissedCall += (s, e) => missed.TrySetResult(true);
			a.TalkingEnded += (s, e) => endedA.TrySetResult(e);

			a.Call(new Peer("102") { Mode = TsuuwaModes.Personal });
			var offered = await Within(incoming);
			Assert.Equal((TsuuwaModes.Personal, "101"), (offered.Mode, offered.No));
			// Nobody answers: the call rings until the caller gives up, and the server's release ends
			// it on the callee's side.
			await Task.Delay(300);
			Assert.Equal(GalrinorTalkStatus.InComming, b.TalkStatus);
			a.EndTalk();
			await Within(endedA);
			Assert.Null((await Within(endedB)).FailReason);
			Assert.True(await Within(missed));
			Assert.False(startedB);
			var missedLog = Assert.Single(b.GetMissedCallTalkLog());
			Assert.Equal((HacchakuKbns.Chakushin, TsuuwaModes.Personal, "101", false), (missedLog.HacchakuKbn, missedLog.Mode, missedLog.No, missedLog.IsSuccess));
			b.SetConfirmTalkLog(b.GetMissedCallTalkLog());
			Assert.Empty(b.GetMissedCallTalkLog());
			Assert.Single(b.TalkLogs);

			// A code that nobody holds: the server refuses the call.
			endedA = Next<TalkEndEventArgs>();
			a.Call(new Peer("555") { Mode = TsuuwaModes.Personal });
			Assert.Equal(CallingFailureException.FailReasons.NoExist, (await Within(endedA)).FailReason);
			var failed = a.TalkLogs.First();
			Assert.Equal(("555", false), (failed.No, failed.IsSuccess));
			Assert.Equal(GalrinorTalkStatus.None, a.TalkStatus);
		}
		finally
		{
			((IDisposable)a).Dispose();
			((IDisposable)b).Dispose();
		}
	}

	[Fact]
	public async Task KeepaliveSilenceOrAClosedLinkMakesTheAgentConnectAgain()
	{
		// A session server that takes the connection and never answers, not even the keepalive.
		var silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		var ua = Setup(new GalrinorImplementation(), "http://127.0.0.1:9/galrinor/api", "device-103", 103,
			new Plugin.Galrinor.Net.IPEndPoint("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port), keepalive: 1);
		try
		{
			using var first = await silent.AcceptTcpClientAsync().WaitAsync(Wait);
			// The login: O30H for 103 of C001.
			var login = new byte[16];
			await first.GetStream().ReadExactlyAsync(login).AsTask().WaitAsync(Wait);
			Assert.Equal(new byte[] { 0x30, 0x00, 0x00, 0x67, 0x00, 0x04 }, login[4..10]);
			// After a keepalive left unanswered for 10 s, the agent drops the link and logs in again.
			using var second = await silent.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(20));
			await second.GetStream().ReadExactlyAsync(login).AsTask().WaitAsync(Wait);
			Assert.Equal(0x30, login[4]);
			// A connection the server closes is taken up again at once.
			second.Close();
			using var third = await silent.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(3));
		}
		finally
		{
			((IDisposable)ua).Dispose();
			silent.Stop();
		}
	}

	[Fact]
	public async Task DirectoryComesFromTheServerAndIsServedFromTheCacheWithinItsSpan()
	{
		await using var host = await ServerHost.StartAsync();
		var ua = Setup(CrossGalrinor.Current, host, "device-101", 101);
		try
		{
			Assert.Equal(("101", "Base 101", "1"), (ua.GetMe().Cd, ua.GetMe().Name, ua.GetMe().MainGroupCd));
			var groups = ua.GetAllGroups().ToArray();
			Assert.Equal(new[] { "1:Dispatch:101,102", "2:Field:101,103" }, groups.Select(g => $"{g.Cd}:{g.Name}:{string.Join(",", g.Members.Select(m => m.Cd))}"));
			Assert.Equal(new[] { "102:Car 102", "103:Car 103", "900:Console 900" }, ua.OtherAgents().Select(p => $"{p.Cd}:{p.Name}"));
			var mine = ua.GetMyGroup();
			Assert.Equal(("1", "2"), (mine.Main.Cd, string.Join(",", mine.Subs.Select(g => g.Cd))));

			var customer = host.Data["galrinor"]["customers"][0];
			customer["groups"][0]["name"] = "Renamed";
			customer["userAgents"][1]["name"] = "Van 102";
			customer["userAgents"][0]["name"] = "HQ 101";
			// Inside the refresh span the local cache answers; refresh asks the server again.
			Assert.Equal("Dispatch", ua.GetAllGroups().First().Name);
			Assert.Equal("Car 102", ua.OtherAgents().First().Name);
			Assert.Equal("Base 101", ua.GetMe().Name);
			Assert.Equal("Renamed", ua.GetAllGroups(true).First().Name);
			Assert.Equal("Van 102", ua.OtherAgents(true).First().Name);
			ua.UserAgentInfoRefreshSpan = TimeSpan.Zero;
			Assert.Equal("HQ 101", ua.GetMe().Name);

			// The channels joined are kept on the server as "group#channel,...".
			ua.SetChannel(new Plugin.Galrinor.Models.Channel { Group = groups[0], Nos = new[] { 3, 5 } });
			var channel = Assert.Single(ua.GetMyChannels(true));
			Assert.Equal(("Renamed", "3,5"), (channel.Group.Name, string.Join(",", channel.Nos)));
			// They are the main group's: another main group drops them.
			ua.SetGroup(groups, groups[1]);
			Assert.Empty(ua.GetMyChannels(true));

			Assert.Equal(ChangeUserAgentCdResults.UserAgentCdAlreadyExists, ua.ChangeMyCd(102));
			Assert.Equal(101, ua.MyCd);
		}
		finally
		{
			((IDisposable)ua).Dispose();
		}
	}
}
