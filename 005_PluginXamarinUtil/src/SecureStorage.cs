namespace Plugin.XamarinUtil;

/// <summary>
/// Secrets kept apart from the other preferences, in a store of their own. The host has no Android
/// keystore, so nothing here encrypts them.
/// </summary>
public static class SecureStorage
{
	static string SharedName => AppInfo.PackageName + ".securestorage";

	public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Get(key, null, SharedName));

	public static Task SetAsync(string key, string value)
	{
		Preferences.Set(key, value, SharedName);
		return Task.CompletedTask;
	}

	public static bool Remove(string key)
	{
		var had = Preferences.Get(key, null, SharedName) != null;
		Preferences.Remove(key, SharedName);
		return had;
	}
}
