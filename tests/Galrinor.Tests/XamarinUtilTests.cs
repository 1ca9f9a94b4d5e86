/*
 * Checks the utility classes against real files under TestHost's folders. Preferences must persist
 * to a JSON store and fall back to the given default once a key is removed or set to null. Logger
 * must write to the day's file and prune old logs. FilePcl and DirectoryPcl must create, write,
 * read and refuse an existing file. Location's distance is checked against a known pair of points.
 */
using Plugin.XamarinUtil;

namespace Galrinor.Tests;

public class XamarinUtilTests
{
	[Fact]
	public void PreferencesWrittenAreReadBackFromTheStoreAndRemoved()
	{
		var when = new DateTime(2026, 5, 1, 13, 2, 9, DateTimeKind.Local);
		Preferences.Set("pref_string", "abc");
		Preferences.Set("pref_int", 42);
		Preferences.Set("pref_bool", true);
		Preferences.Set("pref_date", when);

		// The store lives under TestHost.DataRoot, so finding the key in its text shows it was
		// written to disk and not only kept in memory.
		var store = Path.Combine(TestHost.DataRoot, "shared_prefs", "preferences.json");
		Assert.Contains("pref_int", File.ReadAllText(store));
		Assert.Equal("abc", Preferences.Get("pref_string", null));
		Assert.Equal(42, Preferences.Get("pref_int", 0));
		Assert.True(Preferences.Get("pref_bool", false));
		Assert.Equal(when, Preferences.Get("pref_date", DateTime.MinValue));

		Preferences.Remove("pref_int");
		// A removed key, or a string set to null, reads back as the default passed in.
		Assert.Equal(7, Preferences.Get("pref_int", 7));
		Preferences.Set("pref_string", (string)null);
		Assert.Equal("none", Preferences.Get("pref_string", "none"));
	}

	[Fact]
	public void LoggerWritesTheDaysFileAndDeletesLogsOlderThanFifteenDays()
	{
		var dir = TestHost.NewFolder("logs");
		var old = Path.Combine(dir, "20000101_msg.log");
		var recent = Path.Combine(dir, "recent_msg.log");
		File.WriteAllText(old, "old");
		File.WriteAllText(recent, "recent");
		// These dates sit on either side of the fifteen-day cutoff: one a minute past it and one a
		// day inside it, so only the first is deleted.
		File.SetLastWriteTime(old, DateTime.Now.AddDays(-15).AddMinutes(-1));
		File.SetLastWriteTime(recent, DateTime.Now.AddDays(-14));

		Logger.SavePath = dir;
		Logger.LogFileSuffix = "_msg";
		Logger.Info("Net", "connected");
		Logger.Error("Net", "lost", new InvalidOperationException("boom"));

		// The day's file is named yyyyMMdd plus LogFileSuffix, in SavePath.
		var lines = File.ReadAllLines(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + "_msg.log"));
		Assert.EndsWith("> [INFO](Net)connected", lines[0]);
		Assert.Contains("[ERROR](Net)lost", lines[1]);
		Assert.Contains("boom", lines[1]);
		Assert.False(File.Exists(old));
		Assert.True(File.Exists(recent));
	}

	[Fact]
	public void DistanceBetweenTwoPointsIsTheGreatCircleDistance()
	{
		// Tokyo station to Shin-Osaka: about 403 km along the great circle.
		var km = Location.CalculateDistance(35.6812, 139.7671, new Location(34.7334, 135.5002), DistanceUnits.Kilometers);
		// About 403 km, with a 3 km margin either way.
		Assert.InRange(km, 400, 406);
		// The same point gives zero to six decimal places.
		Assert.Equal(0, Location.CalculateDistance(35, 139, new Location(35, 139), DistanceUnits.Kilometers), 6);
	}

	[Fact]
	public void FilePclCreatesNewWritesReadsAndRefusesAnExistingFile()
	{
		var dir = Path.Combine(TestHost.NewFolder("pcl"), "rec");
		Assert.False(Plugin.XamarinUtil.IO.DirectoryPcl.Exists(dir));
		Plugin.XamarinUtil.IO.DirectoryPcl.Create(dir);
		var path = Path.Combine(dir, "a.wav");
		using (var f = Plugin.XamarinUtil.IO.FilePcl.Open(path, Plugin.XamarinUtil.IO.FilePclMode.CreateNew))
		{
			f.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
			// After writing 1 to 4, going back to position 1 makes a two-byte read return 2 and 3.
			f.Position = 1;
			var buf = new byte[2];
			Assert.Equal(2, f.Read(buf, 0, 2));
			Assert.Equal(new byte[] { 2, 3 }, buf);
		}
		// CreateNew on a file that now exists throws IOException; the 4 bytes stay, as the length
		// check shows.
		Assert.Throws<IOException>(() => Plugin.XamarinUtil.IO.FilePcl.Open(path, Plugin.XamarinUtil.IO.FilePclMode.CreateNew));
		Assert.Equal(4, Plugin.XamarinUtil.IO.FilePcl.GetInfo(path).Length);
		Assert.Equal(new[] { path }, Plugin.XamarinUtil.IO.DirectoryPcl.GetFiles(dir));
	}
}
