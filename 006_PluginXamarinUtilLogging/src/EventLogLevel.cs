/*
 * Severity levels: DEBUG through FATAL take 0 to 4, and TRACE is 9.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Plugin.XamarinUtil.Logging
{
	public enum EventLogLevel
	{
		DEBUG, INFO, WARN, ERROR, FATAL, TRACE = 9
	}
}
