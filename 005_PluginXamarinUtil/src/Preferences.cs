/*
 * Stores settings as string values in one JSON object file per shared name, in a shared_prefs
 * folder beside the app's files folder. Typed Get and Set overloads format numbers and dates with
 * the invariant culture and work on the default file; the internal overloads take a shared name.
 * Every read loads the file. Every change loads the file, edits it and rewrites it under one lock.
 */
using System.Globalization;
using System.Text.Json;

namespace Plugin.XamarinUtil;

/// <summary>
/// Key-value settings kept in the app's private storage, one JSON file per shared name, as Android
/// keeps shared preferences. Every call reads the file, so a value set survives a restart.
/// </summary>
public static class Preferences
{
	/// <summary>
	/// One lock serves all files; Update calls Load while it holds the lock, which works because
	/// the lock is reentrant.
	/// </summary>
	static readonly object _sync = new object();

	const string DefaultSharedName = "preferences";

	public static string Get(string key, string defaultValue) => Read(key, null, s => s) ?? defaultValue;
	/// <summary>
	/// A stored value that does not parse makes the typed Get calls throw rather than return the
	/// default.
	/// </summary>
	public static int Get(string key, int defaultValue) => Read(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));
	public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);
	public static long Get(string key, long defaultValue) => Read(key, defaultValue, s => long.Parse(s, CultureInfo.InvariantCulture));
	public static double Get(string key, double defaultValue) => Read(key, defaultValue, s => double.Parse(s, CultureInfo.InvariantCulture));
	/// <summary>
	/// Dates are kept as ToBinary numbers, which keep the DateTimeKind along with the ticks.
	/// </summary>
	public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, s => DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)));

	public static void Set(string key, string value) => Write(key, value);
	public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
	/// <summary>
	/// Writes True or False, which bool.Parse reads back.
	/// </summary>
	public static void Set(string key, bool value) => Write(key, value.ToString());
	public static void Set(string key, long value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
	/// <summary>
	/// The R format keeps enough digits for the double to read back unchanged.
	/// </summary>
	public static void Set(string key, double value) => Write(key, value.ToString("R", CultureInfo.InvariantCulture));
	public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

	public static void Remove(string key) => Update(DefaultSharedName, d => d.Remove(key));

	public static void Clear() => Update(DefaultSharedName, d => d.Clear());

	internal static string Get(string key, string defaultValue, string sharedName) =>
		Load(sharedName).TryGetValue(key, out var v) && v != null ? v : defaultValue;

	internal static void Set(string key, string value, string sharedName) => Update(sharedName, d => d[key] = value);

	internal static void Remove(string key, string sharedName) => Update(sharedName, d => d.Remove(key));

	static T Read<T>(string key, T defaultValue, Func<string, T> parse)
	{
		var d = Load(DefaultSharedName);
		// A missing key or a null value gives the default; parsing happens only when a value is
		// present.
		return d.TryGetValue(key, out var s) && s != null ? parse(s) : defaultValue;
	}

	/// <summary>
	/// Setting null removes the key, as on Android.
	/// </summary>
	static void Write(string key, string value) =>
		Update(DefaultSharedName, d => { if (value == null) d.Remove(key); else d[key] = value; });

	/// <summary>
	/// The parent of FilesDir is the app's private data folder, so each file lands in shared_prefs
	/// inside it, named after the shared name with a .json ending.
	/// </summary>
	static string PathOf(string sharedName) =>
		Path.Combine(Path.GetDirectoryName(Platform.AppContext.FilesDir.AbsolutePath), "shared_prefs", sharedName + ".json");

	static Dictionary<string, string> Load(string sharedName)
	{
		lock (_sync)
		{
			var path = PathOf(sharedName);
			if (!File.Exists(path))
				return new Dictionary<string, string>();
			// A file that holds JSON null also gives an empty dictionary.
			return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
		}
	}

	static void Update(string sharedName, Action<Dictionary<string, string>> change)
	{
		lock (_sync)
		{
			var d = Load(sharedName);
			change(d);
			var path = PathOf(sharedName);
			// Creates shared_prefs on the first write.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Writing to a .tmp file and moving it over the target means a reader never loads a
			// half-written file; the move replaces the old one.
			File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(d));
			File.Move(path + ".tmp", path, true);
		}
	}
}
