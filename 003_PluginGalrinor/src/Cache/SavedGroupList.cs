/*
 * One-row table whose fixed key "Id" holds the group list as JSON.
 */
using SQLite;

namespace Plugin.Galrinor.Cache
{
	internal class SavedGroupList
	{
		[PrimaryKey]
		public string Id { get; set; } = "Id";
		public string GroupList { get; set; }
	}
}
