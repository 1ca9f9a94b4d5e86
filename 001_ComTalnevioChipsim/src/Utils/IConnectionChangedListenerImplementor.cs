/*
 * Bridges a Java connection-change listener to a C# event. The Java side calls OnConnectionChanged
 * with an int status, and the implementor raises Handler with the sender it was built with and the
 * status wrapped in ConnectionChangedEventArgs.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Utils
{
	// event args for com.talnevio.chipsim.utils.ConnectionChangedListener.onConnectionChanged
	public partial class ConnectionChangedEventArgs : global::System.EventArgs {
		public ConnectionChangedEventArgs (int status)
		{
			this.status = status;
		}

		int status;
		public int Status {
			get { return status; }
		}
	}

	/// <summary>
	/// The Java listener behind a C# event: each onConnectionChanged raises Handler with the event's
	/// sender.
	/// </summary>
	[global::Android.Runtime.Register ("mono/com/talnevio/chipsim/utils/ConnectionChangedListenerImplementor")]
	internal sealed partial class IConnectionChangedListenerImplementor : global::Java.Lang.Object, IConnectionChangedListener {

		static readonly JniPeerMembers _members = new XAPeerMembers ("mono/com/talnevio/chipsim/utils/ConnectionChangedListenerImplementor", typeof (IConnectionChangedListenerImplementor));

		object sender;

		public unsafe IConnectionChangedListenerImplementor (object sender) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "()V";
			// The handle is still zero when C# code creates the object, so the Java peer is built
			// through its no-argument constructor and bound to this instance. When Java created
			// the peer first, the handle is already set and this step is skipped.
			if (Handle == IntPtr.Zero) {
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			}
			this.sender = sender;
		}

		#pragma warning disable 0649
		public EventHandler<ConnectionChangedEventArgs> Handler;
		#pragma warning restore 0649

		public void OnConnectionChanged (int status)
		{
			// Copying the delegate first means a handler removed between the check and the call
			// cannot turn it null.
			var __h = Handler;
			if (__h != null)
				__h (sender, new ConnectionChangedEventArgs (status));
		}

		/// <summary>
		/// True once no handler is attached.
		/// </summary>
		internal static bool __IsEmpty (IConnectionChangedListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
