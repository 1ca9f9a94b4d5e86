// Stand-in for the call-state side of Android.Telephony on the Android host: the handset's GSM
// call state is what the host sets (idle unless told), and the callbacks registered for it are
// told of each change through their executor.
namespace Android.Telephony
{
	public enum CallState { Ringing = 1, Offhook = 2 }

	public abstract class TelephonyCallback : Java.Lang.Object
	{
		public interface ICallStateListener
		{
			void OnCallStateChanged(int state);
		}
	}

	public partial class TelephonyManager
	{
		readonly List<(Java.Util.Concurrent.IExecutor executor, TelephonyCallback callback)> telephonyCallbacks = new List<(Java.Util.Concurrent.IExecutor, TelephonyCallback)>();
		CallState callState;

		public CallState CallStateForSubscription
		{
			get => callState;
			set
			{
				callState = value;
				(Java.Util.Concurrent.IExecutor executor, TelephonyCallback callback)[] list;
				lock (telephonyCallbacks) list = telephonyCallbacks.ToArray();
				foreach (var (executor, callback) in list)
					if (callback is TelephonyCallback.ICallStateListener l)
						executor.Execute(() => l.OnCallStateChanged((int)value));
			}
		}

		public void RegisterTelephonyCallback(Java.Util.Concurrent.IExecutor executor, TelephonyCallback callback)
		{
			lock (telephonyCallbacks) telephonyCallbacks.Add((executor, callback));
		}

		public void UnregisterTelephonyCallback(TelephonyCallback callback)
		{
			lock (telephonyCallbacks) telephonyCallbacks.RemoveAll(c => c.callback == callback);
		}
	}
}
