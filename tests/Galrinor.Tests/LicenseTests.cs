using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.Data.WebServices;
using Galrinor.Shared.Devices;
using Galrinor.Shared.Initializing;
using Galrinor.Shared.Resx;
using Newtonsoft.Json.Linq;
using Plugin.Galrinor;
using Plugin.Galrinor.Audio;
using StubServer;

namespace Galrinor.Tests;

/// <summary>
/// The licence and account jobs of the app (LicenseManager as StartupBase creates it, McAccount,
/// the maintenance screen's auth code) against the stub server's licence and account APIs, the
/// app's settings pointed at it. Global, Settings and CrossGalrinor are static: one collection
/// with the other CrossGalrinor tests.
/// </summary>
[Collection("EventLogger")]
public class LicenseTests
{
	/// <summary>The platform start-up's part; the voice setup after activation is not reached.</summary>
	class Startup : StartupBase
	{
		protected override void StartBackgroundTask() { }
		protected override void StopBackgroundTask() { }
		protected override AudioSetting CreateAudioSetting() => throw new NotSupportedException();
		protected override IDeviceInfo GetDeviceInfo() => throw new NotSupportedException();
	}

	class NoApp : IApp
	{
		public StartupPage GetStartupPage() => null;
		public void StartUseAppPage() { }
		public void ShowLicensePage() { }
		public void ShowLoginPage() { }
		public Task ShowMainAsync(StartupArgument args) => Task.CompletedTask;
		public void Exit() { }
		public void OnStart(StartupArgument args) { }
		public void OnSleep() { }
		public void OnResume() { }
	}

	/// <summary>A fresh stub server, the device's settings cleared and pointed at it.</summary>
	static async Task<ServerHost> Device(string deviceId)
	{
		var host = await ServerHost.StartAsync();
		Settings.ClearAll();
		Settings.ServerBaseUri = host.BaseUri.ToString();
		CrossGalrinor.Current.Initialize(AppConfiguration.GetIntance(), deviceId);
		if (Global.LicenseManager == null)
		{
			// An unlicensed start: step 1 creates and starts the licence manager.
			new Startup().Start(new NoApp(), null);
			Assert.True(SpinWait.SpinUntil(() => Global.LicenseManager?.IsStarted == true, 10000));
		}
		return host;
	}

	[Fact]
	public async Task ARefusedTokenRefreshEndsInLogout()
	{
		await using var host = await Device("lic-handset-c");
		var account = new McAccount(AppConfiguration.GetIntance());
		Global.McAccount = account;
		int logouts = 0;
		EventHandler<EventArgs> onLogout = (s, e) => logouts++;
		Global.Logout += onLogout;
		try
		{
			// A start with a stored refresh token the account API does not know (any more).
			account.ForceAuthorizedAndBackgroundRefresh("unknown-refresh-token");

			Assert.Null(account.GetToken());
			Assert.Equal(1, logouts);
		}
		finally
		{
			Global.Logout -= onLogout;
		}
	}

	[Fact]
	public async Task ADeactivationClearsTheSettingsAlreadyRead()
	{
		await using var host = await Device("lic-handset-e");
		Settings.CallRejection = new Plugin.Galrinor.Models.CallRejection { UseCallRejection = true };
		Assert.True(Settings.CallRejection.UseCallRejection);

		// Signed in by a (refused) activation; the licence API holds none for this device, and
		// licenseNotFound ends in LicenseDeactivated.
		Global.LicenseManager.Activate("admin@c001", "c001-password", 103, 0);
		Global.LicenseManager.Deactiveate();

		Assert.False(Settings.CallRejection.UseCallRejection);
	}

	[Fact]
	public async Task TheMaintenanceScreensAuthCodeSignsInOnceAndTheLicenceAPIRefusesTheLicence()
	{
		await using var host = await Device("lic-handset-d");
		var account = new McAccount(AppConfiguration.GetIntance());
		Assert.True(account.Login("admin@c001", "c001-password"));
		Global.McAccount = account;
		var screen = new AuthCodeGenerationPageViewModel();

		await screen.GenerateAsync();

		Assert.Matches("^[0-9]{8}$", screen.AuthCode);
		var refused = Global.LicenseManager.ActivateByAuthCode(screen.AuthCode, 0, 0, 103, 0);
		Assert.Equal(("licenseCountOver", AppResources.Msg_License_Activation_Error_LicenseCount), (refused.ErrorCode, refused.ErrorMessage));
		Assert.Equal((string.Empty, (ushort)0), (Settings.CustomerCd, Settings.UserAgentCd));
		Assert.Equal("authorizeError", Global.LicenseManager.ActivateByAuthCode(screen.AuthCode, 0, 0, 103, 0).ErrorCode);
	}
}
