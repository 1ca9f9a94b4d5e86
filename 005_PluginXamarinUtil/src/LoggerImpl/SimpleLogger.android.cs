/*
 * Appends log lines to one file per day in SavePath and can also mirror them to the Android log.
 * The writers, the current file name and the lock are static, so all instances share one open file
 * and their writes are serialized.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Android.Util;
using Java.IO;

namespace Plugin.XamarinUtil.LoggerImpl;

internal class SimpleLogger : ILogger
{
	static	FileWriter		_fw = null;
	static	BufferedWriter	_bw = null;
	static	string			_logFile = null;
	static	object			_sync = new object();

	public SimpleLogger()
	{

	}

	public	string			SavePath { get;set; }
	public	bool			EnableDebugConsole { get;set; } = false;
	public  string			LogFileSuffix { get; set; }


	public void Write(string log)
	{
		PlatformWriteLog(log);
	}


	private void PlatformWriteLog(string log)
	{
		var path	= this.SavePath;

		if(this.EnableDebugConsole)
		{
			Log.WriteLine( Android.Util.LogPriority.Debug, string.Empty, log );
		}

		if(string.IsNullOrEmpty(path))
		{
			return;
		}

		if(!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}

		if(path.EndsWith("/") == false)
		{
			path	+= "/";
		}

		string	suffix	= string.Empty;
		if( !string.IsNullOrEmpty( this.LogFileSuffix ) )
		{
			suffix	= this.LogFileSuffix;
		}

		// With SavePath "/logs" and suffix "_net" this gives "/logs/<yyyyMMdd>_net.log"; a new day
		// or a different path or suffix changes the name.
		var		fileName	= path + DateTime.Now.ToString("yyyyMMdd") + suffix + ".log";
		lock(_sync)
		{
			// When the name changes, the old writers are closed, stale logs are pruned and the new
			// file is opened in append mode.
			if(_logFile != fileName)
			{

				if( _bw != null )
				{
					_bw.Close();
					_bw	= null;
				}

				if( _fw != null )
				{
					_fw.Close();
					_fw	= null;
				}

				
				// A pruning failure is only reported, so logging continues.
				try
				{
					RemoveOldLogs();
				}
				catch( Exception ex )
				{
					Log.WriteLine( LogPriority.Warn, "XamarinUtil", "古いログファイルを削除できませんでした。" + ex.Message );
				}

				_fw = new FileWriter( fileName, true );
				_bw = new BufferedWriter( _fw );
				_logFile	= fileName;
			}

			_bw.Append( log );
			_bw.NewLine();
			// Flushing after each line puts every entry on disk at once.
			_bw.Flush();
		}
	}



	/// <summary>
	/// Deletes .log files in SavePath last written 15 or more days ago; it runs only when the log
	/// file switches.
	/// </summary>
	private void RemoveOldLogs()
	{
		foreach( var file in Directory.GetFiles( SavePath ) )
		{
			if( file.EndsWith( ".log" ) )
			{
				var time	= System.IO.File.GetLastWriteTime( file );
				var elap	= DateTime.Now - time;
				if( elap.TotalDays >= 15 )
				{
					System.IO.File.Delete( file );
				}

			}
		}
	}
}
