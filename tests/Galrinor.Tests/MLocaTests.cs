using Android.Locations;
using Newtonsoft.Json.Linq;
using Plugin.MLoca;
using StubServer;

namespace Galrinor.Tests;

/// <summary>
/// The stub server, and CrossMLoca started on its first mobile the way the app starts it.
/// </summary>
public sealed class MLocaFixture : IAsyncLifetime
{
	public const string Token = "mloca-token-c0001";

	public ServerHost Server { get; private set; }
	public Config Conf { get; private set; }
	public List<IMLoca.MobileChangedEventArgs> MobileChanges { get; } = new List<IMLoca.MobileChangedEventArgs>();
	public List<IMLoca.MGateAddressChangedEventArgs> MGateChanges { get; } = new List<IMLoca.MGateAddressChangedEventArgs>();

	/// <summary>The app's MLoca settings, pointed at the stub server.</summary>
	public class Config : IConfiguration
	{
		public string ApiBaseUri;
		public string GetMlocaApiBaseUri() => ApiBaseUri;
		public string GetRealTimeApiBaseUri() => "";
		public int GetMlocaGpsSpan() => 2;
		public int GetGpsMinTime() => 1;
		public int GetGpsMinDistance() => 0;
		public int? GetLatestBatteryLevel() => 80;
		public int GetGpsIntervalTime() => 60;
		public int GetGpsIntervalTimeOut() => 30;
		public bool GetGpsIntervalModeEnabled() => false;
	}

	public class Auth : IMLocaTeamAuth
	{
		public string GetToken() => Token;
	}

	public async Task InitializeAsync()
	{
		Server = await ServerHost.StartAsync();
		TestHost.Bind(Server, 101, "IMEI:358240051111110");
		Conf = new Config { ApiBaseUri = Server.BaseUri + "mloca/api" };
		CrossMLoca.Current.MobileChanged += (s, e) => { lock (MobileChanges) MobileChanges.Add(e); };
		CrossMLoca.Current.MGateAddressChanged += (s, e) => { lock (MGateChanges) MGateChanges.Add(e); };
		CrossMLoca.Current.Initialize(Conf, "IMEI:358240051111110");
		await CrossMLoca.Current.StartAsync(new Auth(), "100001");
	}

	public async Task DisposeAsync()
	{
		await StopAsync(CrossMLoca.Current);
		await Server.DisposeAsync();
	}

	/// <summary>Stop returns before it is done: wait until it is, and for the upload loop to end.</summary>
	public static async Task StopAsync(IMLoca mloca)
	{
		mloca.Stop();
		for (int i = 0; i < 100 && mloca.IsRunning; i++)
			await Task.Delay(50);
		await Task.Delay(300);
	}
}

// The plugin logs through the static EventLogger that LoggingTests watch.
[Collection("EventLogger")]
public class MLocaTests : IClassFixture<MLocaFixture>
{
	readonly MLocaFixture fixture;

	public MLocaTests(MLocaFixture fixture)
	{
		this.fixture = fixture;
	}

	[Fact]
	public void StartFindsTheMobileAndItsButtonAndPlotSettings()
	{
		var mloca = CrossMLoca.Current;
		Assert.True(mloca.IsRunning);
		Assert.True(mloca.IsLicensed);
		Assert.Equal(("100001", "801", "Unit 801", "C0001"), (mloca.Me.Id, mloca.Me.No, mloca.Me.Name, mloca.Me.CustomerCd));
		lock (fixture.MobileChanges)
			Assert.Contains(fixture.MobileChanges, e => e.Mobile?.Id == "100001");

		var setting = mloca.BizButtonSetting;
		Assert.Equal(4, setting.BtnCount);
		Assert.Equal(new[] { "Available", "Moving", "On site", "Break" }, setting.BtnNames);
		Assert.Equal(new[] { "Damage", "Delivery" }, mloca.GetMLocaFilePlotSettings(false).Select(p => p.Label));
		Assert.True(mloca.IsGpsListening());
	}

	[Fact]
	public async Task PressedButtonIsTheStateReadBack()
	{
		var mloca = CrossMLoca.Current;
		using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
		await mloca.UploadButtonStateAsync(DateTimeOffset.Now, "mloca10key", 3, mloca.BizButtonSetting.BtnNames[2], mloca.GetLatestPosition(), cts.Token);

		Assert.Equal(3, mloca.GetMyState(false));
		Assert.Equal(3, mloca.GetMyState(true));
	}

	[Fact]
	public async Task PositionFromTheGeolocatorReachesMGateAsAValidFrame()
	{
		var mloca = CrossMLoca.Current;
		var manager = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
		// A position of its own each run: the plugin's database keeps the last one sent.
		var lat = Math.Round(35 + Random.Shared.NextDouble(), 6);
		var lon = Math.Round(139 + Random.Shared.NextDouble(), 6);
		mloca.SetEmagencyState(true);
		try
		{
			manager.SetTestProviderLocation(LocationManager.GpsProvider, new Android.Locations.Location(LocationManager.GpsProvider)
			{
				Latitude = lat,
				Longitude = lon,
				HasAccuracy = true,
				Accuracy = 8,
				Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
			});

			// The receiver keeps only frames whose marks, length and BCC check out.
			JObject state = null;
			for (int i = 0; i < 100; i++)
			{
				state = MLocaServer.Of(fixture.Server).LastState("100001");
				if (state != null && (double)state["lat"] == lat)
					break;
				await Task.Delay(100);
			}
			Assert.Equal(lat, (double)state["lat"]);
			Assert.Equal(lon, (double)state["lng"]);
			var events = state["evt"].Select(e => ((int)e["id"], (int)e["val"])).ToList();
			Assert.Contains((1, 1), events);
			Assert.Contains((2, 1), events);
			Assert.Contains((7, 1), events);
		}
		finally
		{
			mloca.SetEmagencyState(false);
		}

		// The address came from the API's server infos; the app keeps it from this event.
		lock (fixture.MGateChanges)
			Assert.Contains(fixture.MGateChanges, e => e.Address == "127.0.0.1" && e.Port == fixture.Server.Port("mgate"));
	}

	[Fact]
	public async Task UnknownMobileIdEndsInTheNoMobilePath()
	{
		var mloca = new MLocaImplementation();
		var changes = new List<IMLoca.MobileChangedEventArgs>();
		// The recovery loop runs the setup again at once on another thread and raises this too.
		mloca.MobileChanged += (s, e) => { lock (changes) changes.Add(e); };
		mloca.Initialize(fixture.Conf, "000000000000000");
		await mloca.StartAsync(new MLocaFixture.Auth(), "999999");
		try
		{
			Assert.True(mloca.IsRunning);
			Assert.False(mloca.IsLicensed);
			Assert.Null(mloca.Me);
			lock (changes)
			{
				Assert.NotEmpty(changes);
				Assert.All(changes, e => Assert.Null(e.Mobile));
			}
			Assert.False(mloca.IsGpsListening());
			Assert.Null(mloca.CheckDeviceLicense());
			Assert.False(mloca.CheckLicense());
		}
		finally
		{
			await MLocaFixture.StopAsync(mloca);
		}
	}
}
