/*
 * Cache row pairing a talk's primary-key Id with its JSON text.
 */
using SQLite;

namespace Plugin.Galrinor.Cache
{
	internal class TalkInfo
	{
		[PrimaryKey]
		public string Id { get; set; }
		public string Json { get; set; }
	}
}
