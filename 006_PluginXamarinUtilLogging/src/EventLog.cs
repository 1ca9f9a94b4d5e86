using Newtonsoft.Json;

namespace Plugin.XamarinUtil.Logging
{
	/// <summary>
	/// One structured entry: its content is held under its tag, and more can be added beside it
	/// (e.g. "c_network").
	/// </summary>
	public class EventLog
	{
		public EventLog(DateTimeOffset time, EventLogLevel level, EventLogSource source, string tag, object content)
		{
			Time = time;
			Level = level.ToString();
			Source = source;
			Tag = tag;
			Contents = new Dictionary<string, object> { [tag] = content };
		}

		[JsonProperty("time")]
		public DateTimeOffset Time { get; private set; }

		/// <summary>
		/// The level's name, e.g. "INFO".
		/// </summary>
		[JsonProperty("level")]
		public string Level { get; private set; }

		[JsonProperty("source")]
		public EventLogSource Source { get; private set; }

		[JsonProperty("tag")]
		public string Tag { get; private set; }

		[JsonProperty("contents")]
		public IDictionary<string, object> Contents { get; private set; }
	}
}
