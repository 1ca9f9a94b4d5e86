using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using NWaves.Audio;
using NWaves.Signals;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using StubServer;
using static Galrinor.Tests.UserAgentTests;

namespace Galrinor.Tests;

/// <summary>
/// Voice end to end: two user agents set up as the app does (UserAgentTests) talk through the stub
/// relay, with the handset's microphone and speaker as WAV files (stubs/Android/Media.cs). A third
/// member of the talk speaks the session protocol itself and keeps the datagrams the relay forwards
/// to it: what A sends, as the relay gets it.
/// </summary>
[Collection("EventLogger")]
public class VoiceTests
{
	[Fact]
	public async Task TheToneOfAsMicrophoneReachesBsSpeakerInTheClearAndEncryptedAndIsRecorded()
	{
		Environment.SetEnvironmentVariable("ANDROID_MIC_WAV", ToneWav());
		await using var host = await ServerHost.StartAsync();
		var a = Setup(CrossGalrinor.Current, host, "device-101", 101);
		var b = Setup(new GalrinorImplementation(), host, "device-102", 102);
		using var tcp = new TcpClient();
		using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		TaskCompletionSource<bool> startedA = null, startedB = null, endedA = null, heard = null;
		TaskCompletionSource<TalkEndEventArgs> endedB = null;
		// A presses PTT in the talk once its start is complete, as the talk screen does.
		a.StartTalkingSoundCompleted += (s, e) => startedA.TrySetResult(true);
		b.TalkingStarted += (s, e) => startedB.TrySetResult(true);
		a.TalkingEnded += (s, e) => endedA.TrySetResult(true);
		b.TalkingEnded += (s, e) => endedB.TrySetResult(e);
		b.SpeakerChanged += (s, e) => { if (e.No == "101") heard.TrySetResult(true); };

		// A calls everyone (group 0); A's tone must sound in B's speaker (and recording).
		async Task<(byte[] Offer, List<byte[]> Relayed)> TalkAsync(bool recorded)
		{
			(startedA, startedB, endedA, heard, endedB) = (Next<bool>(), Next<bool>(), Next<bool>(), Next<bool>(), Next<TalkEndEventArgs>());
			var speaker = Path.Combine(TestHost.NewFolder("speaker"), "speaker.wav");
			Environment.SetEnvironmentVariable("ANDROID_SPEAKER_WAV", speaker);
			a.Call(new Peer("0") { Mode = TsuuwaModes.Group });
			await Within(startedA);
			await Within(startedB);
			var offer = await ReadAsync(tcp);
			a.MicrophoneOn = true;
			await Within(heard);
			var until = DateTime.Now + TimeSpan.FromSeconds(10);
			while (Peak(speaker) < 0.2)
			{
				Assert.True(DateTime.Now < until, "B's speaker stayed silent");
				await Task.Delay(50);
			}
			// The recording mixes both sides up to the shorter; B's silent microphone side is filled
			// by whole seconds of the talk: a second more keeps the tone in it.
			if (recorded)
				await Task.Delay(1000);
			a.MicrophoneOn = false;
			a.EndTalk();
			await Within(endedA);
			var end = await Within(endedB);
			Assert.True(File.Exists(end.AudioFile) && (!recorded || Peak(end.AudioFile) >= 0.2), "B's recording is missing or silent");
			Assert.Equal(0x96, (await ReadAsync(tcp))[4]);
			var relayed = new List<byte[]>();
			var from = new IPEndPoint(IPAddress.Any, 0);
			while (udp.Available > 0)
				relayed.Add(udp.Receive(ref from));
			Assert.NotEmpty(relayed);
			return (offer, relayed);
		}

		try
		{
			await LoggedInAsync(a);
			await LoggedInAsync(b);
			// The third member: 103, its device bound, logs in, names its UDP endpoint (O30H, O25H) and asks for its reject list.
			TestHost.Bind(host, 103, "device-103");
			await tcp.ConnectAsync(IPAddress.Loopback, host.Port("session"));
			var port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
			Send(tcp, 0x30, [0, 103, 0, 4, .. "C001"u8]);
			Send(tcp, 0x25, [0, 103, 0, 0, (byte)(port >> 8), (byte)port, 0, 127, 0, 0, 1]);
			Send(tcp, 0x1C, [0, 103, 1, 2, 0]);
			Assert.Equal(0x9C, (await ReadAsync(tcp))[4]);

			// Crypt off: the offer has no crypt part and A's voice packets go as they are (Fmt3, A's cd).
			var (offer, relayed) = await TalkAsync(false);
			Assert.Equal(8 + 30, offer.Length);
			Assert.All(relayed, d => Assert.Equal(new byte[] { 3, 0, 101 }, d[..3]));

			// Crypt on for A (its functional setting) with the types its app info names: AES256, a
			// key for the talk, and no datagram in the clear; with that key each is A's voice packet.
			Assert.Equal(UpdateFunctionalSettingsResults.Success, a.UpdateFunctionalSettings(new FunctionalSettings(true)));
			CrossGalrinor.Current.UpdateAppInfo();
			(offer, relayed) = await TalkAsync(true);
			Assert.Equal(new byte[] { 2, 16 }, offer[36..38]);
			Assert.Equal(32, offer[54]);
			using var aes = Aes.Create();
			aes.Key = offer[55..87];
			Assert.All(relayed, d =>
			{
				Assert.NotEqual(new byte[] { 3, 0, 101 }, d[..3]);
				Assert.Equal(new byte[] { 3, 0, 101 }, aes.DecryptCbc(d, offer[38..54], PaddingMode.Zeros)[..3]);
			});
		}
		finally
		{
			((IDisposable)a).Dispose();
			((IDisposable)b).Dispose();
			Environment.SetEnvironmentVariable("ANDROID_MIC_WAV", null);
			Environment.SetEnvironmentVariable("ANDROID_SPEAKER_WAV", null);
		}
	}

	[Fact]
	public async Task AnEmptyDatagramLeavesTheVoicePortReceiving()
	{
		// A relay of its own answers the STUN request as the stub relay does.
		using var relay = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
		var stun = Task.Run(async () =>
		{
			var r = await relay.ReceiveAsync();
			byte[] answer = [0xFF, .. System.Text.Encoding.UTF8.GetBytes($"IPAddress:{r.RemoteEndPoint.Address},Port:{r.RemoteEndPoint.Port}")];
			await relay.SendAsync(answer, answer.Length, r.RemoteEndPoint);
			return r.RemoteEndPoint;
		});
		var transport = new Plugin.Galrinor.UserAgents.Legacy.Streaming.Transports.UdpTransport();
		var batting = Next<bool>();
		transport.Batting += (s, e) => batting.TrySetResult(true);
		try
		{
			await transport.OpenAsync(new Plugin.Galrinor.Net.IPEndPoint("127.0.0.1", ((IPEndPoint)relay.Client.LocalEndPoint).Port), TimeSpan.FromSeconds(20), false);
			var app = await stun;
			// An empty datagram, then the relay's hole-punching answer: it must still be heard.
			await relay.SendAsync([], 0, app);
			await relay.SendAsync([0x04], 1, app);
			await Within(batting);
		}
		finally
		{
			transport.Close();
		}
	}

	/// <summary>A frame to the session server: 01 02 LEN CNT CMD UAT content BCC 03.</summary>
	static void Send(TcpClient tcp, byte cmd, byte[] content)
	{
		byte[] f = [1, 2, (byte)(content.Length + 8), 0, cmd, 0, .. content, 0, 3];
		f[^2] = f[..^2].Aggregate((x, y) => (byte)(x ^ y));
		tcp.GetStream().Write(f);
	}

	static async Task<byte[]> ReadAsync(TcpClient tcp)
	{
		var head = new byte[3];
		await tcp.GetStream().ReadExactlyAsync(head).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
		var rest = new byte[head[2] - 3];
		await tcp.GetStream().ReadExactlyAsync(rest).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
		return [.. head, .. rest];
	}

	/// <summary>A microphone's WAV file: a second of a 430 Hz tone.</summary>
	internal static string ToneWav()
	{
		var mic = Path.Combine(TestHost.NewFolder("mic"), "tone.wav");
		using var file = File.Create(mic);
		new WaveFile(new DiscreteSignal(8000, Enumerable.Range(0, 8000).Select(i => (float)(0.4 * Math.Sin(2 * Math.PI * 430 * i / 8000))).ToArray()), 16).SaveTo(file);
		return mic;
	}

	/// <summary>The loudest sample of a 16-bit WAV file with a 44-byte header, 1 at full scale.</summary>
	internal static double Peak(string wav)
	{
		if (!File.Exists(wav))
			return 0;
		using var file = new FileStream(wav, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		var bytes = new byte[file.Length];
		file.ReadExactly(bytes);
		var peak = 0;
		for (int i = 44; i + 1 < bytes.Length; i += 2)
			peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(bytes, i)));
		return peak / 32768.0;
	}
}
