using System.Reflection;

namespace Plugin.XamarinUtil;

/// <summary>
/// The installed package: its name from the context, its versions from the app's assembly.
/// </summary>
public static class AppInfo
{
	static Assembly AppAssembly => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

	public static string PackageName => Platform.AppContext.PackageName;

	public static string Name => AppAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? AppAssembly.GetName().Name;

	public static string VersionString => AppAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion?.Split('+')[0]
		?? AppAssembly.GetName().Version?.ToString(3);

	public static string BuildString => AppAssembly.GetName().Version?.Revision.ToString() ?? "0";
}
