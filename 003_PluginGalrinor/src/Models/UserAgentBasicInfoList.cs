/*
 * Wraps an array of UserAgentBasicInfo read from the data key.
 */
using Newtonsoft.Json;

namespace Plugin.Galrinor.Models;

public class UserAgentBasicInfoList
{
	[JsonProperty("data")]
	public UserAgentBasicInfo[] Data { get; set; }
}
