/*
 * Root of the device setting, mapped to JSON by Newtonsoft through the short key on each property.
 * Most properties are nested groups defined alongside. A group whose key is missing stays null, so
 * readers must check for null before going deeper.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Plugin.Galrinor.Models;

public class Setting
{
	[JsonProperty("fv")]
	public int FmtVersion { get; set; }

	[JsonProperty("pw")]
	public string Password { get; set; }

	[JsonProperty("rest")]
	public Restrictions Restrictions { get; set; }

	[JsonProperty("fil")]
	public Filtering Filtering { get; set; }

	[JsonProperty("apr")]
	public Approved Approved { get; set; }

	[JsonProperty("br")]
	public Breakin Breakin { get; set; }

	[JsonProperty("cr")]
	public CallRejection CallRejection { get; set; }

	/// <summary>
	/// Populate with a null default makes a missing au key set null, so null means the value was
	/// not sent, which is distinct from false.
	/// </summary>
	[JsonProperty("au", DefaultValueHandling = DefaultValueHandling.Populate)]
	[DefaultValue(null)]
	public bool? AutoUpdate { get; set; }

	[JsonProperty("aau")]
	public int AutoAppUpdate { get; set; }

	[JsonProperty("su")]
	public int SystemUpdate { get; set; }

	[JsonProperty("not")]
	public Notification Notification { get; set; }

	[JsonProperty("lan")]
	public Launcher Launcher { get; set; }

	[JsonProperty("mps")]
	public MultiProfileSim MultiProfileSim { get; set; }

	[JsonProperty("psm")]
	public PublicSafetyMobile PublicSafetyMobile { get; set; }

	[JsonProperty("as")]
	public AdvancedSettings AdvancedSettings { get; set; }
}
