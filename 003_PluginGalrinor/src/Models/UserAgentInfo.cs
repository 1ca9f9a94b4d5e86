/*
 * Adds sub-group codes and current channel numbers to the basic user-agent fields.
 */
namespace Plugin.Galrinor.Models;

public class UserAgentInfo : UserAgentBasicInfo
{
	public string[] SubGroupCds { get; set; }

	public string CurrentChannelNos { get; set; }
}
