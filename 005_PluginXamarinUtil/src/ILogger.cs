/*
 * Contract for a logger with a save folder, a console echo switch and a file-name suffix.
 */
namespace Plugin.XamarinUtil;

public interface ILogger
{
	string SavePath { get; set; }
	bool EnableDebugConsole { get; set; }
	string LogFileSuffix { get; set; }

	void Write( string log );
}
