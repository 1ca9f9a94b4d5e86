/*
 * Holds the tag string that LogStartApp gives the app-start event.
 */
namespace Plugin.XamarinUtil.Logging
{
	public class EventLogTag
	{
		public const string AppStart = "c_app_start";
	}
}
