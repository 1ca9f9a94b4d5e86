using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using NWaves.Audio;
using NWaves.Signals;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using StubServer;
using static Galrinor.Tests.UserAgentTests;

namespace Galrinor.Tests;

/// <summary>
/// The session server's login and its other call kinds (channel, around, dispatcher, monitoring)
/// through user agents set up as the app does (UserAgentTests), 101 through CrossGalrinor.
/// </summary>
[Collection("EventLogger")]
public class CallKindTests
{
	/// <summary>
	/// Licensed, logged-in handsets of these codes; each notes its talks: "Mode No" when one starts,
	/// "end" or the fail reason when it ends.
	/// </summary>
	static async Task<(IUserAgent[], List<string>[])> HandsetsAsync(ServerHost host, params ushort[] cds)
	{
		var uas = cds.Select(cd => Setup(cd == 101 ? CrossGalrinor.Current : new GalrinorImplementation(), host, "device-" + cd, cd)).ToArray();
		var talks = uas.Select(ua =>
		{
			var seen = new List<string>();
			ua.TalkingStarted += (s, e) => { lock (seen) seen.Add($"{e.Peer.Mode} {e.Peer.No}"); };
			ua.TalkingEnded += (s, e) => { lock (seen) seen.Add(e.FailReason?.ToString() ?? "end"); };
			return seen;
		}).ToArray();
		foreach (var ua in uas)
			await LoggedInAsync(ua);
		return (uas, talks);
	}

	static async Task SeenAsync(List<string> talks, params string[] expected)
	{
		var until = DateTime.Now + TimeSpan.FromSeconds(20);
		while (true)
		{
			lock (talks)
			{
				if (talks.SequenceEqual(expected))
					return;
				Assert.True(DateTime.Now < until, "talks: " + string.Join(", ", talks));
			}
			await Task.Delay(50);
		}
	}

	static void Dispose(params IUserAgent[] uas)
	{
		foreach (var ua in uas)
			((IDisposable)ua).Dispose();
	}

	[Fact]
	public async Task AnAgentWithoutALicenceIsRefusedAtLoginUntilItsDeviceHoldsOne()
	{
		await using var host = await ServerHost.StartAsync();
		var (uas, talks) = await HandsetsAsync(host, 101);
		var c = Setup(new GalrinorImplementation(), host, "device-103", 103, licensed: false);
		// Each attempt to connect starts with Connecting: a second one follows a login the server closed.
		var dropped = Next<bool>();
		var attempts = 0;
		c.ServerStatusChanged += (s, e) =>
		{
			if (e.ServerStatus.SessionServerConnectionStatus == SessionServerConnectionStatus.Connecting && Interlocked.Increment(ref attempts) == 2)
				dropped.TrySetResult(true);
		};
		try
		{
			// 103 is not bound to a device: its login is closed, and nobody reaches it.
			await Within(dropped);
			uas[0].Call(new Peer("103") { Mode = TsuuwaModes.Personal });
			await SeenAsync(talks[0], $"{CallingFailureException.FailReasons.NoRegist}");
			TestHost.Bind(host, 103, "device-103");
			await LoggedInAsync(c);
		}
		finally
		{
			Dispose([.. uas, c]);
		}
	}

	[Fact]
	public async Task AChannelCallReachesOnlyTheAgentOnThatChannel()
	{
		await using var host = await ServerHost.StartAsync();
		var (uas, talks) = await HandsetsAsync(host, 101, 102, 103);
		try
		{
			var group = uas[1].GetAllGroups().First(g => g.Cd == "1");
			uas[1].SetChannel(new Channel { Group = group, Nos = new[] { 5 } });
			uas[2].SetChannel(new Channel { Group = group, Nos = new[] { 6 } });

			// Channel 5 of the caller's main group, then channel 6 of group 1 by its triplet.
			uas[0].Call(new Peer("5") { Mode = TsuuwaModes.Channel });
			await SeenAsync(talks[1], $"{TsuuwaModes.ExtChannel} 5");
			uas[0].EndTalk();
			await SeenAsync(talks[1], $"{TsuuwaModes.ExtChannel} 5", "end");
			uas[0].Call(new Peer("1#6") { Mode = TsuuwaModes.ExtChannel, Channel = new() { GroupCd = "1", ChannelNo = "6" } });
			await SeenAsync(talks[2], $"{TsuuwaModes.ExtChannel} 6");
			uas[0].EndTalk();
			await SeenAsync(talks[2], $"{TsuuwaModes.ExtChannel} 6", "end");
			await SeenAsync(talks[0], $"{TsuuwaModes.ExtChannel} 5", "end", $"{TsuuwaModes.ExtChannel} 6", "end");
			await SeenAsync(talks[1], $"{TsuuwaModes.ExtChannel} 5", "end");
		}
		finally
		{
			Dispose(uas);
		}
	}

	/// <summary>An MGate position frame of the mobile, as the handset sends it; back once MGate holds it.</summary>
	static async Task PositionAsync(ServerHost host, string mobileId, double lat, double lng)
	{
		var json = Encoding.UTF8.GetBytes(new JObject { ["mid"] = mobileId, ["lat"] = lat, ["lng"] = lng }.ToString());
		byte[] f = [1, 2, (byte)((json.Length + 13) >> 8), (byte)(json.Length + 13), 0, 0x10, 0, 0, 1, 0, 0xA2, .. json, 0, 3];
		f[^2] = f[..^2].Aggregate((x, y) => (byte)(x ^ y));
		using var udp = new UdpClient();
		await udp.SendAsync(f, f.Length, new IPEndPoint(IPAddress.Loopback, host.Port("mgate")));
		for (int i = 0; i < 100 && (double?)MLocaServer.Of(host).LastState(mobileId)?["lat"] != lat; i++)
			await Task.Delay(50);
	}

	[Fact]
	public async Task AnAroundCallReachesTheNearAgentAndNotTheFarOne()
	{
		await using var host = await ServerHost.StartAsync();
		var (uas, talks) = await HandsetsAsync(host, 101, 102, 103);
		try
		{
			// Without a position of its own the caller is refused.
			uas[0].Call(new Peer(string.Empty) { Mode = TsuuwaModes.Around });
			await SeenAsync(talks[0], $"{CallingFailureException.FailReasons.NoExist}");
			// 102 is about 560 m away, 103 about 5.6 km; data.json's range is 1000 m.
			await PositionAsync(host, "100001", 35.0, 139.0);
			await PositionAsync(host, "100002", 35.005, 139.0);
			await PositionAsync(host, "100003", 35.05, 139.0);
			uas[0].Call(new Peer(string.Empty) { Mode = TsuuwaModes.Around });
			await SeenAsync(talks[1], $"{TsuuwaModes.Around} ");
			uas[0].EndTalk();
			await SeenAsync(talks[1], $"{TsuuwaModes.Around} ", "end");
			await SeenAsync(talks[0], $"{CallingFailureException.FailReasons.NoExist}", $"{TsuuwaModes.Around} ", "end");
			await SeenAsync(talks[2]);
		}
		finally
		{
			Dispose(uas);
		}
	}

	[Fact]
	public async Task ADispatcherCallReachesTheLoggedInConsole()
	{
		await using var host = await ServerHost.StartAsync();
		var (uas, talks) = await HandsetsAsync(host, 101, 102);
		IUserAgent[] consoles = [];
		try
		{
			// 102 is no console: with none logged in the call is refused.
			uas[0].Call(new Peer(string.Empty) { Mode = TsuuwaModes.Operator });
			await SeenAsync(talks[0], $"{CallingFailureException.FailReasons.NoRegist}");
			(consoles, var heard) = await HandsetsAsync(host, 900);
			uas[0].Call(new Peer(string.Empty) { Mode = TsuuwaModes.Operator });
			await SeenAsync(heard[0], $"{TsuuwaModes.Operator} ");
			uas[0].EndTalk();
			await SeenAsync(heard[0], $"{TsuuwaModes.Operator} ", "end");
			await SeenAsync(talks[0], $"{CallingFailureException.FailReasons.NoRegist}", $"{TsuuwaModes.Operator} ", "end");
			await SeenAsync(talks[1]);
		}
		finally
		{
			Dispose([.. uas, .. consoles]);
		}
	}

	[Fact]
	public async Task MonitoringLetsTheCallerHearTheTargetsMicrophoneAndEndsAfterItsSeconds()
	{
		var mic = Path.Combine(TestHost.NewFolder("mic"), "tone.wav");
		using (var file = File.Create(mic))
			new WaveFile(new DiscreteSignal(8000, Enumerable.Range(0, 8000).Select(i => (float)(0.4 * Math.Sin(2 * Math.PI * 430 * i / 8000))).ToArray()), 16).SaveTo(file);
		var speaker = Path.Combine(TestHost.NewFolder("speaker"), "speaker.wav");
		Environment.SetEnvironmentVariable("ANDROID_MIC_WAV", mic);
		Environment.SetEnvironmentVariable("ANDROID_SPEAKER_WAV", speaker);
		await using var host = await ServerHost.StartAsync();
		var (uas, talks) = await HandsetsAsync(host, 101, 102);
		try
		{
			// The monitoring call's compulsion flag reaches the target with it.
			var compulsion = Next<bool>();
			uas[1].TalkingStarted += (s, e) => compulsion.TrySetResult(e.Peer.IsCompulsion);
			var start = DateTime.Now;
			uas[0].Call(new Peer("102") { Mode = TsuuwaModes.Monitoring, MonitoringSec = 10, IsCompulsion = true });
			await SeenAsync(talks[1], $"{TsuuwaModes.Monitoring} 101");
			Assert.True(await Within(compulsion));
			Assert.Equal(GalrinorTalkStatus.Monitored, uas[1].TalkStatus);
			// Nobody presses PTT: the tone of 102's microphone sounds in 101's speaker.
			while (VoiceTests.Peak(speaker) < 0.2)
			{
				Assert.True(DateTime.Now < start.AddSeconds(10), "the caller's speaker stayed silent");
				await Task.Delay(50);
			}
			await SeenAsync(talks[0], $"{TsuuwaModes.Monitoring} 102", "end");
			await SeenAsync(talks[1], $"{TsuuwaModes.Monitoring} 101", "end");
			Assert.InRange((DateTime.Now - start).TotalSeconds, 9.5, 15);
		}
		finally
		{
			Dispose(uas);
			Environment.SetEnvironmentVariable("ANDROID_MIC_WAV", null);
			Environment.SetEnvironmentVariable("ANDROID_SPEAKER_WAV", null);
		}
	}
}
