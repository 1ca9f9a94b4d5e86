/*
 * Wraps a Java device class through JNI so managed code can open and close it, open and close
 * logical channels on a slot, send APDU-style commands over a channel, reset the card or modem,
 * and pass status strings back to it. Each call looks up its Java method by a name-and-signature
 * string in the shared static _members table. String arguments become JNI local references that
 * are freed in a finally block. Connection changes reach managed code either through the Listener
 * property or through the ConnectionStatus event, which installs one listener object through
 * SetOnConnectionStatusListener.
 */
using Android.Runtime;
using System;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Device
{

	/// <summary>
	/// DoNotGenerateAcw=true means no Java callable wrapper is built for this type, so the Java
	/// class must already exist under exactly this registered name.
	/// </summary>
	[global::Android.Runtime.Register("com/talnevio/chipsim/device/SelfDevice", DoNotGenerateAcw=true)]
	public sealed class SelfDevice : global::Java.Lang.Object, global::Com.Talnevio.Chipsim.Interface.IJavaDevice, global::Com.Talnevio.Chipsim.Interface.IAPDUInterface {

		/// <summary>
		/// Caches the Java class and the method IDs for every call below. The class name must match
		/// the Register attribute, or every lookup fails at run time.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/device/SelfDevice", typeof (SelfDevice));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the runtime which Java class and managed type
		/// these bindings describe, so it can tell a managed subclass apart from this exact type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The runtime uses this constructor to wrap a Java object that already exists; transfer
		/// says whether the wrapper takes over the given JNI reference.
		/// </summary>
		internal SelfDevice (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "(Landroid/content/Context;)V", "")]
		public unsafe SelfDevice (global::Android.Content.Context context)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Identifies the Java constructor that takes a Context; it must match the Register
			// attribute above.
			const string __id = "(Landroid/content/Context;)V";

			// A handle that is already set means a Java object is already attached to this
			// wrapper, so a second one is not created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((context == null) ? IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				// StartCreateInstance creates the Java peer for this object's actual runtime type.
				// SetHandle then takes ownership of the returned local reference, and
				// FinishCreateInstance runs the Java constructor with the Context argument; the
				// three steps depend on this order.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			} finally {
				// Keeps context reachable until the JNI call has finished, so the handle passed
				// above stays valid for the whole call.
				global::System.GC.KeepAlive (context);
			}
		}

		/// <summary>
		/// Holds the one listener implementor weakly, so the event does not keep it alive by
		/// itself. All handlers added to ConnectionStatus share it.
		/// </summary>
		private global::System.WeakReference weak_implementor_SetOnConnectionStatusListener;

		public event global::System.EventHandler<global::Com.Talnevio.Chipsim.Utils.ConnectionChangedEventArgs> ConnectionStatus {
			add {
				// The first add creates an implementor through
				// __CreateIConnectionChangedListenerImplementor and registers it with
				// SetOnConnectionStatusListener. Later adds only append value to that
				// implementor's Handler.
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListener, global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListenerImplementor> (
						ref weak_implementor_SetOnConnectionStatusListener,
						__CreateIConnectionChangedListenerImplementor,
						SetOnConnectionStatusListener,
						(__h) => __h.Handler += value
				);
			}
			remove {
				// After value is removed, if the implementor reports __IsEmpty, the Java listener
				// is reset by passing null to SetOnConnectionStatusListener.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListener, global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListenerImplementor> (
						ref weak_implementor_SetOnConnectionStatusListener,
						global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListenerImplementor.__IsEmpty,
						(__v) => SetOnConnectionStatusListener (null),
						(__h) => __h.Handler -= value
				);
			}
		}

		private global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListenerImplementor __CreateIConnectionChangedListenerImplementor ()
		{
			return new global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListenerImplementor (this);
		}

		/// <summary>
		/// Wraps the Java companion class; it exposes only its own class handle and peer members
		/// and binds no methods.
		/// </summary>
		[Register ("com/talnevio/chipsim/device/SelfDevice$Companion", DoNotGenerateAcw = true)]
		public sealed class Companion : global::Java.Lang.Object
		{
			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			internal Companion (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Kept separate from the outer _members because it names a different Java class.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/device/SelfDevice$Companion", typeof (Companion));
		}

		public unsafe global::Android.Content.Context Context {
			[Register ("getContext", "()Landroid/content/Context;", "")]
			get {
				const string __id = "getContext.()Landroid/content/Context;";
				try {
					// A nonvirtual call, so SelfDevice's own Java getContext runs even when the
					// Java object is a subclass that overrides it. TransferLocalRef lets GetObject
					// take over and release the returned reference.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::Android.Content.Context> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		public unsafe global::Com.Talnevio.Chipsim.Model.DeviceInfo DeviceInfo {
			[Register ("getDeviceInfo", "()Lcom/talnevio/chipsim/model/DeviceInfo;", "")]
			get {
				const string __id = "getDeviceInfo.()Lcom/talnevio/chipsim/model/DeviceInfo;";
				try {
					// Unlike Context, this call dispatches virtually, so an override on the Java
					// object's class is the one that runs.
					var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.DeviceInfo> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Reads and writes through getListener and setListener, which are different Java methods
		/// from the one the ConnectionStatus event uses.
		/// </summary>
		public unsafe global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListener Listener {
			[Register ("getListener", "()Lcom/talnevio/chipsim/utils/ConnectionChangedListener;", "")]
			get {
				const string __id = "getListener.()Lcom/talnevio/chipsim/utils/ConnectionChangedListener;";
				try {
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListener> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[Register ("setListener", "(Lcom/talnevio/chipsim/utils/ConnectionChangedListener;)V", "")]
			set {
				const string __id = "setListener.(Lcom/talnevio/chipsim/utils/ConnectionChangedListener;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// A null value goes to Java as a zero handle, that is, a null reference.
					__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (value);
				}
			}
		}

		[Register ("close", "()V", "")]
		public unsafe void Close ()
		{
			const string __id = "close.()V";
			try {
				// Dispatches virtually to Java close; there are no arguments, so the argument
				// pointer is null.
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, null);
			} finally {
			}
		}

		[Register ("iccCloseLogicalChannel", "(II)Z", "")]
		public unsafe bool IccCloseLogicalChannel (int slot, int channel)
		{
			const string __id = "iccCloseLogicalChannel.(II)Z";
			try {
				// Both ints are passed by value in signature order (slot, then channel), and the
				// Java boolean is returned unchanged.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (slot);
				__args [1] = new JniArgumentValue (channel);
				var __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
			}
		}

		[Register ("iccOpenLogicalChannel", "(ILjava/lang/String;I)[B", "")]
		public unsafe byte[] IccOpenLogicalChannel (int slot, string AID, int p2)
		{
			const string __id = "iccOpenLogicalChannel.(ILjava/lang/String;I)[B";
			// AID becomes a JNI local string reference. It is deleted in finally even if the Java
			// call throws, so repeated calls do not pile up local references.
			IntPtr native_AID = JNIEnv.NewString (AID);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (slot);
				__args [1] = new JniArgumentValue (native_AID);
				__args [2] = new JniArgumentValue (p2);
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, __args);
				// GetArray copies the Java byte array into a new managed byte[] and, because of
				// TransferLocalRef, releases the Java array's local reference.
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				JNIEnv.DeleteLocalRef (native_AID);
			}
		}

		[Register ("iccReset", "(I)V", "")]
		public unsafe void IccReset (int slot)
		{
			const string __id = "iccReset.(I)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Nothing is returned, so a failure shows up only as a Java exception surfacing in
				// managed code.
				__args [0] = new JniArgumentValue (slot);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
			}
		}

		[Register ("iccTransmitApduLogicalChannel", "(IIIIIIILjava/lang/String;)[B", "")]
		public unsafe byte[] IccTransmitApduLogicalChannel (int slot, int channel, int cla, int instruction, int p1, int p2, int p3, string data)
		{
			const string __id = "iccTransmitApduLogicalChannel.(IIIIIIILjava/lang/String;)[B";
			IntPtr native_data = JNIEnv.NewString (data);
			try {
				// The eight slots follow the signature (IIIIIIILjava/lang/String;) exactly: slot,
				// channel, the header values cla, instruction, p1, p2 and p3, then data as a Java
				// string. JNI matches by position only, so reordering them would send the wrong
				// values without any error.
				JniArgumentValue* __args = stackalloc JniArgumentValue [8];
				__args [0] = new JniArgumentValue (slot);
				__args [1] = new JniArgumentValue (channel);
				__args [2] = new JniArgumentValue (cla);
				__args [3] = new JniArgumentValue (instruction);
				__args [4] = new JniArgumentValue (p1);
				__args [5] = new JniArgumentValue (p2);
				__args [6] = new JniArgumentValue (p3);
				__args [7] = new JniArgumentValue (native_data);
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, __args);
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				JNIEnv.DeleteLocalRef (native_data);
			}
		}

		[Register ("notifyDevice", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "")]
		public unsafe void NotifyDevice (string operation, string status, string message, string imsi)
		{
			const string __id = "notifyDevice.(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V";
			// All four strings are converted before the call, and each one is released in finally.
			IntPtr native_operation = JNIEnv.NewString (operation);
			IntPtr native_status = JNIEnv.NewString (status);
			IntPtr native_message = JNIEnv.NewString (message);
			IntPtr native_imsi = JNIEnv.NewString (imsi);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (native_operation);
				__args [1] = new JniArgumentValue (native_status);
				__args [2] = new JniArgumentValue (native_message);
				__args [3] = new JniArgumentValue (native_imsi);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_operation);
				JNIEnv.DeleteLocalRef (native_status);
				JNIEnv.DeleteLocalRef (native_message);
				JNIEnv.DeleteLocalRef (native_imsi);
			}
		}

		[Register ("open", "(Ljava/lang/String;I)Z", "")]
		public unsafe bool Open (string arg1, int arg2)
		{
			const string __id = "open.(Ljava/lang/String;I)Z";
			// arg1 and arg2 keep their positional names; the result is the boolean that Java open
			// returns.
			IntPtr native_arg1 = JNIEnv.NewString (arg1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_arg1);
				__args [1] = new JniArgumentValue (arg2);
				var __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_arg1);
			}
		}

		[Register ("resetModem", "()V", "")]
		public unsafe void ResetModem ()
		{
			const string __id = "resetModem.()V";
			try {
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, null);
			} finally {
			}
		}

		[Register ("setOnConnectionStatusListener", "(Lcom/talnevio/chipsim/utils/ConnectionChangedListener;)V", "")]
		public unsafe void SetOnConnectionStatusListener (global::Com.Talnevio.Chipsim.Utils.IConnectionChangedListener listener)
		{
			const string __id = "setOnConnectionStatusListener.(Lcom/talnevio/chipsim/utils/ConnectionChangedListener;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// listener goes to Java as its handle; the ConnectionStatus remove path passes
				// null here.
				__args [0] = new JniArgumentValue ((listener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
			} finally {
				// Keeps listener reachable until Java has received its handle.
				global::System.GC.KeepAlive (listener);
			}
		}

	}
}
