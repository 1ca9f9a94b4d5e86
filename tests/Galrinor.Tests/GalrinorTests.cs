using Newtonsoft.Json.Linq;
using Plugin.Galrinor;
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
	public async Task ActivationTakesAFreeLicenceRefusesOneOverTheCountAndDeactivationFreesIt()
	{
		await using var host = await ServerHost.StartAsync();
		var galrinor = CrossGalrinor.Current;
		galrinor.Initialize(new Conf(host), "handset-a");
		// The login message and the TCP transport encode in Shift_JIS: usable once initialized.
		Assert.Equal(2, System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount("局"));

		var taken = galrinor.Activeate(Team, 102, 0, false, false);
		Assert.Equal(string.Empty, taken.ErrorCode);
		Assert.Equal(("C001", "GALRINOR-1002", "100002", 2, 2),
			(taken.Result.CustomerCd, taken.Result.ChatUserId, taken.Result.MlocaMobileId, taken.Result.UsingLicenseCount, taken.Result.PurchasedLicenseCount));
		Assert.Equal(("102", "Car 102", "1"), (galrinor.GetMe().Cd, galrinor.GetMe().Name, galrinor.GetMe().MainGroupCd));

		var handsetB = new GalrinorImplementation();
		handsetB.Initialize(new Conf(host), "handset-b");
		Assert.Equal("licenseCountOver", handsetB.Activeate(Team, 103, 0, false, false).ErrorCode);
		Assert.Null(handsetB.GetMe());

		var released = galrinor.Deactiveate("C001");
		Assert.Equal((string.Empty, 1), (released.ErrorCode, released.Result.UsingLicenseCount));
		Assert.Null(galrinor.GetMe());
		Assert.Equal("100003", handsetB.Activeate(Team, 103, 0, false, false).Result.MlocaMobileId);
		// Reactiveate goes on with the team auth of the activation.
		Assert.Equal(("C001", "103"), (handsetB.Reactiveate(103, 0, false, false).Result.CustomerCd, handsetB.GetMe().Cd));
	}

	[Fact]
	public async Task RefusedLicenceCallsCarryTheCodesTheAppReads()
	{
		await using var host = await ServerHost.StartAsync();
		var galrinor = CrossGalrinor.Current;
		galrinor.Initialize(new Conf(host), "handset-c");

		Assert.Equal("authorizeError", galrinor.Activeate(new TeamAuth("not-a-team"), 102, 0, false, false).ErrorCode);
		Assert.Equal("userAgentCdAlreadyExists", galrinor.Activeate(Team, 101, 0, false, false).ErrorCode);
		Assert.Equal("invalidUserAgentCd", galrinor.Activeate(Team, 555, 0, false, false).ErrorCode);
		var notHeld = galrinor.Deactiveate("C001");
		Assert.Equal(("licenseNotFound", null), (notHeld.ErrorCode, notHeld.Result));
		Assert.Equal("customerNotFound", galrinor.Deactiveate("C999").ErrorCode);
	}

	[Fact]
	public async Task UpdateAppInfoSendsTheHandsetsStateUnderItsUserAgent()
	{
		await using var host = await ServerHost.StartAsync();
		var galrinor = CrossGalrinor.Current;
		galrinor.Initialize(new Conf(host), "device-101");
		Assert.Equal(string.Empty, galrinor.Activeate(Team, 101, 0, false, false).ErrorCode);

		galrinor.UpdateAppInfo();

		var sent = (JObject)host.Data["galrinor"]["customers"][0]["userAgents"][0]["appInfo"];
		Assert.NotNull(sent);
		Assert.Equal(("main(P1)", "03:00", "True", "AQI="),
			((string)sent["simProfileName"], (string)sent["resetTime"], (string)sent["batteryProtection"], (string)sent["supportCryptTypes"]));
		Assert.False(string.IsNullOrEmpty((string)sent["appVersion"]));
	}
}
