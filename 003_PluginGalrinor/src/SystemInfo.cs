using Plugin.XamarinUtil;

namespace Plugin.Galrinor
{
    /// <summary>
    /// The running app as the web API knows it: its package name and platform.
    /// </summary>
    internal class SystemInfo
    {
        public string AppName { get; } = AppInfo.PackageName;

        public string PlatformName { get; } = "Android";
    }
}
