using Plugin.XamarinUtil.LoggerImpl;

namespace Plugin.XamarinUtil;

/// <summary>
/// The app's daily message log, and named loggers for other logs (e.g. "pmon").
/// </summary>
public static class Logger
{
	static readonly MsgLogger _msgLogger = new MsgLogger();
	static readonly Dictionary<string, ILogger> _loggers = new Dictionary<string, ILogger>();

	public static string SavePath
	{
		get => _msgLogger.SavePath;
		set => _msgLogger.SavePath = value;
	}

	public static string LogFileSuffix
	{
		get => _msgLogger.LogFileSuffix;
		set => _msgLogger.LogFileSuffix = value;
	}

	public static bool EnableDebugConsole
	{
		get => _msgLogger.EnableDebugConsole;
		set => _msgLogger.EnableDebugConsole = value;
	}

	/// <summary>
	/// The same instance for the same name, so one caller may set it up and another write to it.
	/// </summary>
	public static ILogger Get(string name)
	{
		lock (_loggers)
		{
			if (!_loggers.TryGetValue(name, out var logger))
				_loggers[name] = logger = new SimpleLogger();
			return logger;
		}
	}

	public static void Debug(string tag, string msg) => _msgLogger.WriteMessage(tag, "DEBUG", msg);

	public static void Info(string tag, string msg) => _msgLogger.WriteMessage(tag, "INFO", msg);

	public static void Warn(string tag, string msg) => _msgLogger.WriteMessage(tag, "WARN", msg);

	public static void Error(string tag, string msg, Exception ex)
	{
		if (ex != null)
			msg += " " + ex;
		_msgLogger.WriteMessage(tag, "ERROR", msg);
	}
}
