/*
 * SQLite row for setting state: the app and firmware versions, setting ID, revision and time last
 * applied, and a current and a next setting, each kept as text with its own start time, ID and
 * revision.
 */
using System;
using Plugin.Galrinor.Models;
using SQLite;

namespace Plugin.Galrinor.Cache;

internal class AppSettingInfo
{
	/// <summary>
	/// Defaults to a fixed key, so every instance that keeps the default maps to the same row.
	/// </summary>
	[PrimaryKey]
	public string Id { get; set; } = "Id";


	public bool IsNew { get; set; } = true;


	public string applyedAppVersion { get; set; } = "";


	public string applyedFirmVersion { get; set; } = "";


	public long? applyedSettingID { get; set; }

	public int? applyedSettingRevNo { get; set; }

	public DateTime? applyedDateTime { get; set; }

	public DateTime? currentStartDateTime { get; set; }

	public long? currentSettingID { get; set; }

	public int? currentSettingRevNo { get; set; }

	public string currentSetting { get; set; }

	public DateTime? nextStartDateTime { get; set; }

	public long? nextSettingID { get; set; }

	public int? nextSettingRevNo { get; set; }

	public string nextSetting { get; set; }

	public AppSetting GetCurrentAppSetting()
	{
		// Null or empty text returns null instead of an AppSetting. GetNextAppSetting follows the
		// same rule.
		if (string.IsNullOrEmpty(currentSetting))
		{
			return null;
		}
		return new AppSetting(currentSetting);
	}

	public AppSetting GetNextAppSetting()
	{
		if (string.IsNullOrEmpty(nextSetting))
		{
			return null;
		}
		return new AppSetting(nextSetting);
	}
}
