/*
 * Exposes a Java device class to managed code as an abstract peer type whose calls run both ways
 * over JNI. Managed calls to DeviceInfo, NotifyDevice and ResetModem go out through the shared
 * static _members table by Java method name and signature. Each n_ method is a static entry point
 * that Java reaches through the delegate its Get…Handler method builds; it resolves the managed
 * peer from the Java reference and calls the matching virtual member, so a managed override runs
 * when Java calls the method. Close has no body here, and the nested invoker supplies one that
 * forwards to Java.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Impl
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='DirectDataDevice']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/impl/DirectDataDevice", DoNotGenerateAcw=true)]
	public abstract class DirectDataDevice : global::Java.Lang.Object, global::Com.Talnevio.Chipsim.Interface.IDirectDataInterface
	{

		/// <summary>
		/// One table per type, built from the Java class name and this managed type; every property
		/// and method below finds its Java member through it, so the class string must match the
		/// one in the Register attribute.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/impl/DirectDataDevice", typeof (DirectDataDevice));

		/// <summary>
		/// Abstract, so a managed subclass must implement it; the connector name ties Java's
		/// close() to GetCloseHandler, and Java calls then reach the override through n_Close.
		/// </summary>
		[global::Android.Runtime.RegisterAttribute ("close", "()V", "GetCloseHandler")]
		public abstract void Close ();

		/// <summary>
		/// Raw handle of the Java class held by _members; the new modifier hides the inherited
		/// member of the same name.
		/// </summary>
		internal static new IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType both read from _members, which keeps the Java class and
		/// managed type reported to the base consistent with the table used for invocation.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object instead of creating one; transfer says whether this peer
		/// takes ownership of javaReference, and the invoker subclass is built through this path.
		/// </summary>
		protected DirectDataDevice (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[Register (".ctor", "()V", "")]
		public unsafe DirectDataDevice () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle means a Java object is already bound to this peer, so the
			// constructor returns without creating another.
			if (Handle != IntPtr.Zero)
				return;

			// StartCreateInstance creates the Java object for the runtime type from GetType(),
			// SetHandle binds it to this peer and takes over the local reference, and
			// FinishCreateInstance completes construction with the no-argument signature; the
			// handle is set between the two steps so the peer is bound before construction
			// finishes.
			global::Java.Interop.JniObjectReference peerReference = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (
					peerReference.Handle,
					JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Cached for all instances and built on first request by GetGetDeviceInfoHandler, which
		/// the Register attribute on DeviceInfo names.
		/// </summary>
		static Delegate cb_getDeviceInfo;
		static Delegate GetGetDeviceInfoHandler ()
		{
			if (cb_getDeviceInfo == null)
				cb_getDeviceInfo = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDeviceInfo);
			return cb_getDeviceInfo;
		}

		/// <summary>
		/// Java-to-managed entry for getDeviceInfo: DoNotTransfer leaves native__this owned by the
		/// Java caller, and the result goes back as a new local JNI reference.
		/// </summary>
		static IntPtr n_GetDeviceInfo (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talnevio.Chipsim.Impl.DirectDataDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.DirectDataDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.DeviceInfo);
		}

		public virtual unsafe global::Com.Talnevio.Chipsim.Model.DeviceInfo DeviceInfo {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='DirectDataDevice']/method[@name='getDeviceInfo' and count(parameter)=0]"
			[Register ("getDeviceInfo", "()Lcom/talnevio/chipsim/model/DeviceInfo;", "GetGetDeviceInfoHandler")]
			get {
				// The id string is the Java name plus signature used as the lookup key in
				// _members; the returned local reference is passed to GetObject with
				// TransferLocalRef, so the wrapper takes ownership of it.
				const string __id = "getDeviceInfo.()Lcom/talnevio/chipsim/model/DeviceInfo;";
				try {
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.DeviceInfo> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static Delegate cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
		static Delegate GetNotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLL_V) n_NotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_);
			return cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
		}

		static void n_NotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_operation, IntPtr native_status, IntPtr native_message, IntPtr native_imsi)
		{
			// The four string references belong to the Java call frame, so they are read with
			// DoNotTransfer and then passed to NotifyDevice in the order Java supplied them.
			global::Com.Talnevio.Chipsim.Impl.DirectDataDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.DirectDataDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string operation = JNIEnv.GetString (native_operation, JniHandleOwnership.DoNotTransfer);
			string status = JNIEnv.GetString (native_status, JniHandleOwnership.DoNotTransfer);
			string message = JNIEnv.GetString (native_message, JniHandleOwnership.DoNotTransfer);
			string imsi = JNIEnv.GetString (native_imsi, JniHandleOwnership.DoNotTransfer);
			__this.NotifyDevice (operation, status, message, imsi);
		}

		[Register ("notifyDevice", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "GetNotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe void NotifyDevice (string operation, string status, string message, string imsi)
		{
			const string __id = "notifyDevice.(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V";
			// Each managed string becomes a new Java string local reference; the finally block
			// deletes all four even if the Java call throws.
			IntPtr native_operation = JNIEnv.NewString (operation);
			IntPtr native_status = JNIEnv.NewString (status);
			IntPtr native_message = JNIEnv.NewString (message);
			IntPtr native_imsi = JNIEnv.NewString (imsi);
			try {
				// Slots must follow the Java signature order operation, status, message, imsi;
				// stackalloc keeps them on the stack for this call only.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (native_operation);
				__args [1] = new JniArgumentValue (native_status);
				__args [2] = new JniArgumentValue (native_message);
				__args [3] = new JniArgumentValue (native_imsi);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_operation);
				JNIEnv.DeleteLocalRef (native_status);
				JNIEnv.DeleteLocalRef (native_message);
				JNIEnv.DeleteLocalRef (native_imsi);
			}
		}

		static Delegate cb_resetModem;
		static Delegate GetResetModemHandler ()
		{
			if (cb_resetModem == null)
				cb_resetModem = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_ResetModem);
			return cb_resetModem;
		}

		static void n_ResetModem (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talnevio.Chipsim.Impl.DirectDataDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.DirectDataDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ResetModem ();
		}

		[Register ("resetModem", "()V", "GetResetModemHandler")]
		public virtual unsafe void ResetModem ()
		{
			const string __id = "resetModem.()V";
			try {
				// No arguments, so null is passed for the argument pointer.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		static Delegate cb_close;
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Close);
			return cb_close;
		}

		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			// Dispatches Java's close() to whichever managed Close override the peer has.
			global::Com.Talnevio.Chipsim.Impl.DirectDataDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Impl.DirectDataDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Close ();
		}

		void global::Com.Talnevio.Chipsim.Interface.IDirectDataInterface.Request (int p0, global::Java.Lang.Object p1, global::Com.Talnevio.Chipsim.Interface.IDirectDataCallback p2)
		{
		}

		/// <summary>
		/// Values mirror the Java static fields named in each Register attribute: 0, 1, 2 and 3 in
		/// the order listed.
		/// </summary>
		public static class InterfaceConsts {

			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='DirectDataDevice']/field[@name='DATA_TYPE_DEVICE']"
			[Register ("DATA_TYPE_DEVICE")]
			public const int DataTypeDevice = (int) 0;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='DirectDataDevice']/field[@name='DATA_TYPE_EUICC']"
			[Register ("DATA_TYPE_EUICC")]
			public const int DataTypeEuicc = (int) 1;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='DirectDataDevice']/field[@name='DATA_TYPE_SCARD']"
			[Register ("DATA_TYPE_SCARD")]
			public const int DataTypeScard = (int) 2;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='DirectDataDevice']/field[@name='DATA_TYPE_OTASIM']"
			[Register ("DATA_TYPE_OTASIM")]
			public const int DataTypeOtasim = (int) 3;
		}
	}

	/// <summary>
	/// Concrete subclass that lets a Java object of the abstract type be wrapped from a handle; it
	/// registers under the same Java class name and keeps its own _members table keyed to its own
	/// managed type.
	/// </summary>
	[global::Android.Runtime.Register ("com/talnevio/chipsim/impl/DirectDataDevice", DoNotGenerateAcw=true)]
	internal class DirectDataDeviceInvoker : DirectDataDevice {

		public DirectDataDeviceInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/impl/DirectDataDevice", typeof (DirectDataDeviceInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		[Register ("close", "()V", "GetCloseHandler")]
		public override unsafe void Close ()
		{
			// Implements the abstract Close by invoking Java's close() through
			// InvokeAbstractVoidMethod, which runs whatever implementation the Java object's class
			// provides.
			const string __id = "close.()V";
			try {
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, null);
			} finally {
			}
		}

	}
}
