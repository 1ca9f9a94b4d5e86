using System.Reflection;
using Galrinor.Handy.Views.v2;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Themes;
using Galrinor.Views.Handy;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using StubServer;
using static Galrinor.Tests.UserAgentTests;

namespace Galrinor.Tests;

/// <summary>
/// The handset's screens (010) through their view models and KeyEventManager as the pages bind
/// them, on two licensed handsets of the stub server: 101 is this app (Global.UserAgent), 102
/// the other side.
/// </summary>
[Collection("EventLogger")]
public class ScreensTests
{
	/// <summary>The Android head's services: each call is noted, the answer is the default.</summary>
	public class Host : DispatchProxy
	{
		public static readonly List<string> Calls = new();

		protected override object Invoke(MethodInfo method, object[] args)
		{
			lock (Calls)
				Calls.Add(method.Name + "(" + string.Join(",", args ?? []) + ")");
			var type = method.ReturnType;
			if (type == typeof(Task))
				return Task.CompletedTask;
			return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
		}

		static void Register<T>() where T : class => DependencyService.RegisterSingleton(Create<T, Host>());

		static Host()
		{
			DispatcherProvider.SetCurrent(new UIThreadDispatcherProvider());
			// The handset build's globals and theme, as MauiProgram and App set them.
			UIGlobal.Initialize();
			Application.Current = new Application { Resources = new HandyAppTheme() };
			Register<IEntryAlertService>();
			Register<Galrinor.Shared.ViewHelpers.IHUDProvider>();
			Register<Galrinor.Shared.Devices.IDeviceInfo>();
			Register<ISignalPlayer>();
			Register<Galrinor.Shared.MultiProfileSim.ISimManager>();
			Register<IApplicationService>();
		}

		public static void Init() { }
	}

	static T OnUi<T>(Func<T> f)
	{
		Host.Init();
		var tcs = new TaskCompletionSource<T>();
		Application.Current.Dispatcher.Dispatch(() =>
		{
			try { tcs.SetResult(f()); } catch (Exception ex) { tcs.SetException(ex); }
		});
		return tcs.Task.GetAwaiter().GetResult();
	}

	/// <summary>The server and both handsets; disposing ends the handsets, then the server.</summary>
	sealed class Handsets(ServerHost host, IUserAgent a, IUserAgent b) : IAsyncDisposable
	{
		public async ValueTask DisposeAsync()
		{
			Global.UserAgent = null;
			((IDisposable)a).Dispose();
			((IDisposable)b).Dispose();
			await host.DisposeAsync();
			// The agents' last relay (STUN) tries run out before the next test logs.
			await Task.Delay(2000);
		}
	}

	static async Task<(Handsets, IUserAgent, IUserAgent)> HandsetsAsync()
	{
		var host = await ServerHost.StartAsync();
		var a = Setup(CrossGalrinor.Current, host, "device-101", 101);
		var b = Setup(new GalrinorImplementation(), host, "device-102", 102);
		await LoggedInAsync(a);
		await LoggedInAsync(b);
		Global.UserAgent = a;
		return (new Handsets(host, a, b), a, b);
	}

	static void Key(string key) => OnUi(() => KeyEventManager.GetInstance().Handle(key));

	[Fact]
	public async Task DigitsThenTheCallKeyOnTheMainViewCallThatNumber()
	{
		var (host, a, b) = await HandsetsAsync();
		await using var _ = host;
		var incoming = Next<Peer>();
		b.CallIncoming += (s, e) => incoming.TrySetResult(e.Peer);
		// The administrator allows individual calls (the app setting the server hands out).
		Settings.AdminSettings.FunctionRestrictions.TalkModeIndividual = true;
		var vm = OnUi(() => new MainViewModel());
		OnUi(() => Application.Current.MainPage = new ContentPage { BindingContext = vm });

		foreach (var digit in new[] { 1, 0, 2 })
			OnUi(() => KeyEventManager.GetInstance().Handle(digit));
		Key("CallKeyDown");

		Assert.Equal("101", (await Within(incoming)).No);
	}

	[Fact]
	public async Task InTheTalkTheMicrophoneKeyTurnsTheMicrophoneOnAndTheEndKeyEndsIt()
	{
		var (host, a, b) = await HandsetsAsync();
		await using var _ = host;
		var started = Next<bool>();
		var ended = Next<bool>();
		a.TalkingStarted += (s, e) => started.TrySetResult(true);
		a.TalkingEnded += (s, e) => ended.TrySetResult(true);
		// The administrator lets the handset end a talk.
		Settings.AdminSettings.FunctionRestrictions.TalkDisconnect = true;
		var talk = OnUi(() => Screens.Handy.TalkingPageViewModel.GetInstance());
		OnUi(() => Application.Current.MainPage = new ContentPage { BindingContext = talk });
		a.Call(new Peer("102") { Mode = TsuuwaModes.Personal });
		await Within(started);
		// The screen takes the talk up on the UI thread, after the agent's event.
		Assert.True(SpinWait.SpinUntil(() => talk.TalkingViewModel.TalkState == TalkStatus.TalkStart, 5000));

		Key("MicPressed");
		Assert.True(SpinWait.SpinUntil(() => a.MicrophoneOn, 5000));
		Key("MicReleased");
		Key("EndcallKeyDown");
		await Within(ended);
		Assert.Equal(GalrinorTalkStatus.None, a.TalkStatus);
	}

	[Fact]
	public async Task AnUnansweredCallIsMissedInTheHistoryAndTheCallKeyCallsItsPeerBack()
	{
		var (host, a, b) = await HandsetsAsync();
		await using var _ = host;
		// 102 calls this handset, which does not answer; 102 gives up, and the ringing call ends.
		var incoming = Next<Peer>();
		var ended = Next<bool>();
		a.CallIncoming += (s, e) => incoming.TrySetResult(e.Peer);
		a.TalkingEnded += (s, e) => ended.TrySetResult(true);
		b.Call(new Peer("101") { Mode = TsuuwaModes.Personal });
		await Within(incoming);
		b.EndTalk();
		await Within(ended);
		var history = OnUi(() => new Screens.Handy.HistoryPageViewModel());
		var rows = OnUi(() => { history.RefleshLayout(); return history.TalkLogData; });
		OnUi(() => Application.Current.MainPage = new ContentPage { BindingContext = history });

		var row = Assert.Single(rows);
		Assert.Equal((TsuuwaModes.Personal, "102"), (row.Mode, row.No));
		Assert.Contains("Missed", row.InfoTop);
		Assert.Same(row, history.SelectedTalkLog);
		// The handset's UI (2) calls straight back, as the app sets it on activation.
		var ui = Settings.UiVersion;
		Settings.UiVersion = "2";
		try
		{
			var calledBack = Next<Peer>();
			b.CallIncoming += (s, e) => calledBack.TrySetResult(e.Peer);
			Key("CallKeyDown");
			var back = await Within(calledBack);
			Assert.Equal((TsuuwaModes.Personal, "101"), (back.Mode, back.No));
		}
		finally
		{
			Settings.UiVersion = ui;
		}
	}

	[Fact]
	public async Task TheTalkLogPlayerPlaysTheRecordingOfTheTalk()
	{
		var (host, a, b) = await HandsetsAsync();
		await using var _ = host;
		var started = Next<bool>();
		var ended = Next<bool>();
		a.TalkingStarted += (s, e) => started.TrySetResult(true);
		a.TalkingEnded += (s, e) => ended.TrySetResult(true);
		a.Call(new Peer("1") { Mode = TsuuwaModes.Group });
		await Within(started);
		await Task.Delay(1000);
		a.EndTalk();
		await Within(ended);
		// The player the Android head registers.
		DependencyService.RegisterSingleton<ITalkLogPlayer>(Galrinor.Droid.TalkLogPlayer.GetInstance());
		var history = OnUi(() => new Screens.Handy.HistoryPageViewModel());
		var row = OnUi(() => { history.RefleshLayout(); return history.TalkLogData.Single(); });
		var page = OnUi(() => new Screens.Handy.TalkLogPlayerPage(row, new Peer("1") { Mode = TsuuwaModes.Group }));
		var player = page.ViewModel;
		var speaker = Path.Combine(TestHost.NewFolder("speaker"), "speaker.wav");
		Environment.SetEnvironmentVariable("ANDROID_SPEAKER_WAV", speaker);
		try
		{
			player.OnMenu("2");
			Assert.True(player.IsPlaying);
			Assert.InRange(player.Duration, 0.5, 5);
			// The position moves on while it plays, and the playing ends by itself, with the
			// recording's samples in the speaker.
			Assert.True(SpinWait.SpinUntil(() => player.CurrentTime > 0, 5000));
			Assert.True(SpinWait.SpinUntil(() => !player.IsPlaying, 10000));
			Assert.Equal(File.ReadAllBytes(row.TalkLog.AudioFile)[44..], File.ReadAllBytes(speaker)[44..]);
		}
		finally
		{
			Environment.SetEnvironmentVariable("ANDROID_SPEAKER_WAV", null);
			player.Dispose();
		}
	}

	sealed class ChatAuth(string token) : Plugin.Chat.IChatTeamAuth
	{
		public string GetToken() => token;
	}

	[Fact]
	public async Task TextSentFromTheChatScreenReachesTheChannel()
	{
		// Chat users of their own: CrossChat keeps a workspace per user, bound to its first server.
		var data = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
		var users = (Newtonsoft.Json.Linq.JArray)data["chat"]["users"];
		users.Add(Newtonsoft.Json.Linq.JObject.FromObject(new { id = "GALRINOR-1201", name = "1201" }));
		users.Add(Newtonsoft.Json.Linq.JObject.FromObject(new { id = "GALRINOR-1202", name = "1202" }));
		var dataFile = Path.Combine(TestHost.NewFolder("chat-data"), "data.json");
		File.WriteAllText(dataFile, data.ToString());
		await using var server = await ServerHost.StartAsync(dataFile);
		Plugin.Chat.CrossChat.Current.Initialize(server.BaseUri + "chat/api", new Plugin.Chat.ChatSettings(null, null));
		var a = Plugin.Chat.CrossChat.Current.Start(new ChatAuth("token-a"), "GALRINOR-1201");
		var b = Plugin.Chat.CrossChat.Current.Start(new ChatAuth("token-b"), "GALRINOR-1202");
		var key = "GALRINOR/C0001/G/" + Guid.NewGuid().ToString("N");
		var channel = a.Team.CreatePublicChannel(key, key);
		a.Team.Join(channel);
		b.Team.Join(b.Team.GetChannelBySearchKey(key));
		var created = Next<Plugin.Chat.Models.Post>();
		b.PostCreated += (s, e) => { if (e.Post.ChannelId == channel.Id) created.TrySetResult(e.Post); };
		var input = OnUi(() => new ChatViewModel(a.Id, channel.Id, true)).PostInputViewModel;

		input.Message = "hello from the handset";
		Assert.True(input.CanPost);
		OnUi(() => { input.SendCommand.Execute(null); return 0; });

		var post = await Within(created);
		Assert.Equal(("hello from the handset", a.Me.Id), (post.Content.Message, post.User.Id));
		Assert.Equal(string.Empty, input.Message);
	}
}
