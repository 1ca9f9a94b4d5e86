/*
 * Envelope whose ss key carries the Setting tree.
 */
using Newtonsoft.Json;

namespace Plugin.Galrinor.Models;

public class SettingInfo
{
	[JsonProperty("ss")]
	public Setting Settings { get; set; }
}
