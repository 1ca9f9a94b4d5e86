/*
 * Application name, package, version and build strings that LogStartApp copies into the app-start
 * event, under snake_case JSON keys.
 */
using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging.Events
{
	class AppInfo
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("package_name")]
		public string PackageName { get; set; }

		[JsonProperty("version_string")]
		public string VersionString { get; set; }

		[JsonProperty("build_string")]
		public string BuildString { get; set; }
	}
}
