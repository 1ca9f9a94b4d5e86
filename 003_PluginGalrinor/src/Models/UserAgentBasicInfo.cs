/*
 * Basic user-agent data. PstnOn and BuiltinAudioMode start false, not null, while
 * IsSmaphoTrialLicense starts null.
 */
namespace Plugin.Galrinor.Models;

public class UserAgentBasicInfo
{
	public long Id { get; set; }

	public int UaType { get; set; }

	public string Cd { get; set; }

	public string Name { get; set; }

	public string MainGroupCd { get; set; }

	public bool? PstnOn { get; set; } = false;


	public bool? BuiltinAudioMode { get; set; } = false;


	public bool? IsSmaphoTrialLicense { get; set; }

	public LicensePeriod SmaphoTrialPeriod { get; set; }

	public byte Priority { get; set; }
}
