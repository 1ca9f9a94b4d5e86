namespace Plugin.XamarinUtil;

/// <summary>
/// Entry point: called once at start-up, before any other member of the plugin.
/// </summary>
public static class CrossXamarinUtil
{
	public static void Init()
	{
		Platform.Init();
	}
}
