/*
 * One-row table whose fixed key "Id" holds the basic-info list as JSON.
 */
using SQLite;

namespace Plugin.Galrinor.Cache
{
	internal class SavedUserAgentBasicInfo
	{
		[PrimaryKey]
		public string Id { get; set; } = "Id";
		public string UserAgentBasicInfo { get; set; }
	}
}
