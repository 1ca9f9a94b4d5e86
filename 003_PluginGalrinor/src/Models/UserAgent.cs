/*
 * Plain user-agent data. Cd is a ushort here, while UserAgentBasicInfo holds Cd as a string.
 */
namespace Plugin.Galrinor.Models;

public class UserAgent
{
	public long Id { get; set; }

	public ushort Cd { get; set; }

	public string Name { get; set; }

	public string DisplayName { get; set; }

	public bool IsOperator { get; set; }

	public byte Priority { get; set; }
}
