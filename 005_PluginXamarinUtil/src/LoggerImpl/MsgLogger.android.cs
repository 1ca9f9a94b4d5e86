/*
 * Formats leveled, tagged messages with a millisecond timestamp, echoes them to the console when
 * enabled, then passes them to the inherited Write.
 */
using System;
using Android.Util;

namespace Plugin.XamarinUtil.LoggerImpl;

class MsgLogger : SimpleLogger
{
	
	internal	void			WriteMessage( string tag, string level, string msg )
	{
		PlatformWriteMessage( tag, level, msg );
	}

	internal	void			PlatformWriteMessage( string tag, string level, string msg )
	{
		string	log	= DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss fff") + "> [" + level + "](" + tag + ")" + msg;
		if( EnableDebugConsole )
		{
			
			// ERROR goes to standard error, the other listed levels to standard output; any
			// unlisted level is not echoed but is still written.
			switch( level )
			{
				case "DEBUG":
					Console.WriteLine( log );
					break;
				case "INFO":
					Console.WriteLine( log );
					break;
				case "WARN":
					Console.WriteLine( log );
					break;
				case "ERROR":
					Console.Error.WriteLine( log );
					break;
				
			}
		}

		Write( log );
	}
}
