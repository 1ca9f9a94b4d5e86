using Newtonsoft.Json.Linq;
using Plugin.Galrinor;
using Plugin.Galrinor.Audio;
using Plugin.Galrinor.UserAgents.Legacy.Signaling.Messages;
using StubServer;

namespace Galrinor.Tests;

/// <summary>
/// The licence and app-info jobs through CrossGalrinor, as the app calls it, against the stub
/// server; a second GalrinorImplementation plays a second handset. CrossGalrinor is static, and
/// the calls log through EventLogger: one collection with the logging tests.
/// </summary>
[Collection("EventLogger")]
public class GalrinorTests
{
	/// <summary>What the app's AppConfiguration hands in, pointed at the stub server.</summary>
	class Conf : IConfiguration
	{
		readonly ServerHost host;
		public Conf(ServerHost host) { this.host = host; }
		public string GetGalrinorApiBaseUri() => host.BaseUri + "galrinor/api";
		public bool? GetBattryProtectionEnabled() => true;
		public IConfiguration.MultiProfileSimInfo GetMultiProfileSimInfo() => new IConfiguration.MultiProfileSimInfo { SimProfileName = "main(P1)", ResetTime = "03:00" };
	}

	/// <summary>What the app's account hands in: the team's token.</summary>
	class TeamAuth : IGalrinorTeamAuth
	{
		readonly string token;
		public TeamAuth(string token) { this.token = token; }
		public string GetToken() => token;
	}

	static readonly TeamAuth Team = new TeamAuth("c001-team-token");

	[Fact]
	public async Task LicenceCallsAreRefusedWithTheCodesTheAppReads()
	{
		await using var host = await ServerHost.StartAsync();
		var galrinor = CrossGalrinor.Current;
		galrinor.Initialize(new Conf(host), "handset-c");
		// The login message and the TCP transport encode in Shift_JIS: usable once initialized.
		Assert.Equal(2, System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount("局"));

		Assert.Equal("authorizeError", galrinor.Activeate(new TeamAuth("not-a-team"), 102, 0, false, false).ErrorCode);
		var refused = galrinor.Activeate(Team, 102, 0, false, false);
		Assert.Equal(("licenseCountOver", null), (refused.ErrorCode, refused.Result));
		Assert.Equal("licenseCountOver", galrinor.Reactiveate(102, 0, false, false).ErrorCode);
		Assert.Null(galrinor.GetMe());
		var notHeld = galrinor.Deactiveate("C001");
		Assert.Equal(("licenseNotFound", null), (notHeld.ErrorCode, notHeld.Result));
	}

	[Fact]
	public async Task UpdateAppInfoSendsTheHandsetsStateUnderItsUserAgent()
	{
		await using var host = await ServerHost.StartAsync();
		var galrinor = CrossGalrinor.Current;
		TestHost.Bind(host, 101, "device-101");
		galrinor.Initialize(new Conf(host), "device-101");
		using var ua = (IDisposable)galrinor.Setup(Team, "C001", 101, UATypes.Mobile, null, new Plugin.Galrinor.Net.IPEndPoint("0.0.0.0", 40000), SendVoicePacketFormatVersion.Fmt3, false, "1.0", 10, new AudioSetting(), false);

		galrinor.UpdateAppInfo();

		var sent = (JObject)host.Data["galrinor"]["customers"][0]["userAgents"][0]["appInfo"];
		Assert.NotNull(sent);
		Assert.Equal(("main(P1)", "03:00", "True", "AQI="),
			((string)sent["simProfileName"], (string)sent["resetTime"], (string)sent["batteryProtection"], (string)sent["supportCryptTypes"]));
		Assert.False(string.IsNullOrEmpty((string)sent["appVersion"]));
	}
}
