using System;

namespace Plugin.IxvaTec
{
	public class IxvaTecErrorEventArgs : EventArgs
	{
		public string Message { get; private set; }
		/// <summary>
		/// Stores the message as given, null included; it never changes afterward.
		/// </summary>
		public IxvaTecErrorEventArgs (String message)
		{
			Message = message;
		}
	}
}
