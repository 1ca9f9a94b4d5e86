/*
 * Carries an error message as event data, fixed once at construction.
 */
using System;

namespace Plugin.MLoca
{
	public class MLocaErrorEventArgs : EventArgs
	{
		public string Message { get; private set; }
		public MLocaErrorEventArgs (String message)
		{
			Message = message;
		}
	}
}
