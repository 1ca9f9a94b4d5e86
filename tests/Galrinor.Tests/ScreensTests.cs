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
		var api = host.BaseUri + "galrinor/api";
		var a = Setup(CrossGalrinor.Current, api, "device-101", 101);
		var b = Setup(new GalrinorImplementation(), api, "device-102", 102);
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

		Key("MicPressed");
		Assert.True(SpinWait.SpinUntil(() => a.MicrophoneOn, 5000));
		Key("MicReleased");
		Key("EndcallKeyDown");
		await Within(ended);
		Assert.Equal(GalrinorTalkStatus.None, a.TalkStatus);
	}

	[Fact]
	public async Task LicenceWithoutAnAccountIdIsRefusedBeforeAnyCall()
	{
		var vm = OnUi(() => new LicenseViewModel { Password = "c001-password", UserAgentCd = "102" });
		var refusal = await vm.ConsumeLicenseAsync();

		Assert.Equal(Galrinor.Shared.Resx.AppResources.LicensePage_AccountId_Error, refusal);
		Assert.Contains("ShowToast(" + refusal + ",False)", Host.Calls);
	}
}
