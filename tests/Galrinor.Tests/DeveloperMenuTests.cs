using Galrinor.Screens;
using Galrinor.Shared.ViewHelpers;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using StubServer;
using static Galrinor.Tests.UserAgentTests;

namespace Galrinor.Tests;

/// <summary>The settings' developer menu (developer mode): its pages and its aging test.</summary>
[Collection("EventLogger")]
public class DeveloperMenuTests
{
	/// <summary>
	/// In ScreensTests' app (the head's services answer defaults), so the audio setting of row 0,
	/// which reads the handset's audio and the head's device info, is left to the host.
	/// </summary>
	[Fact]
	public async Task EachRowOfTheDeveloperMenuOpensItsPageInTheMenusOwnNavigation()
	{
		ScreensTests.Host.Init();
		var pages = new[] { null, typeof(AgingTestSettingPage), typeof(MLocaSettingPage), null, typeof(DeviceOwnerPage), typeof(UpdatePage),
			typeof(KeepaliveIntervalSettingPage), typeof(PttDelayPage), typeof(BatteryInfoPage), typeof(FlushLogIntervalSettingPage), typeof(KittingOptionPage) };
		var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		Application.Current.Dispatcher.Dispatch(async () =>
		{
			try
			{
				Application.Current.MainPage = new CustomNavigationPage(new ContentPage());
				// As the settings menu opens it.
				var menu = new DeveloperPage();
				await Application.Current.MainPage.Navigation.SafePushModalAsync(menu);
				var navigation = Assert.IsAssignableFrom<NavigationPage>(Application.Current.MainPage.Navigation.ModalStack.Single());
				for (int row = 1; row < pages.Length; row++)
				{
					if (pages[row] == null)
						continue;
					((DeveloperPageViewModel)menu.BindingContext).MenuCommand.Execute(row.ToString());
					Assert.IsType(pages[row], navigation.CurrentPage);
					await navigation.PopAsync();
				}
				done.SetResult();
			}
			catch (Exception ex)
			{
				done.SetException(ex);
			}
		});
		await done.Task;
	}

	[Fact]
	public async Task TheDeveloperMenuOpensTheAudioSettingAndItsAgingTestCallsThePeer()
	{
		await using var server = await ServerHost.StartAsync();
		var other = Setup(CrossGalrinor.Current, server, "device-101", 101);
		try
		{
			await LoggedInAsync(other);
			var incoming = Next<Peer>();
			other.CallIncoming += (s, e) => incoming.TrySetResult(e.Peer);
			var data = await StartTests.App.LicensedStorageAsync(server);
			var prefs = Path.Combine(data, "shared_prefs", "preferences.json");
			var values = JObject.Parse(File.ReadAllText(prefs));
			values["IsDeveloperMode_Key"] = "True";
			File.WriteAllText(prefs, values.ToString());
			using var app = new StartTests.App(server.BaseUri.ToString(), ("ANDROID_APP_DATA", data));
			await app.SeenAsync("Galrinor.Screens.StartupPage", "Talk mode operator");
			// The developer menu is the settings' last row in developer mode; the end key closes
			// what the settings opened. (Waits that ask for no screen: the steps queue.)
			var developer = new[] { "menu", "ok" }.Concat(Enumerable.Repeat("down", 20)).Append("ok").ToArray();
			app.Send(developer.Append("tap Audio setting").ToArray());
			await app.NotedAsync("== Galrinor.Screens.AudioSettingPage");
			app.Send(developer.Prepend("end").ToArray());
			// A call to 101 a second after the start, for two seconds.
			app.Send("tap Aging test", "text 1 1", "text 2 2", "text 3 101", "tap Start");
			await app.NotedAsync("[service] AgingTestService started");
			Assert.Equal("102", (await Within(incoming)).No);
		}
		finally
		{
			((IDisposable)other).Dispose();
		}
	}
}
