/*
 * Adapters create loggers; EventLogger sends each logger batches of events.
 */
using static Android.Provider.Settings;

namespace Plugin.XamarinUtil.Logging
{
	public interface IEventLogAdapter
	{
		IEventLogger NewLogger();
	}

	public  interface IEventLogger
	{
		void Write(EventLog[] e);
	}
}
