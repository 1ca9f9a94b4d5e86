/*
 * Binds a Java device interface that combines the APDU and device interfaces and adds Open, plus
 * an internal invoker that lets a Java object implementing it be used as IJavaDevice. The invoker
 * checks the object's class on construction, holds a global reference to that class, and resolves
 * each Java method ID on first use, caching it in a per-instance field. Outgoing calls marshal
 * arguments into JValue arrays and call through JNIEnv. Incoming calls arrive at static n_
 * methods, which rebuild managed arguments, find the managed peer and call the member, casting to
 * the base interface that declares it. Dispose releases the class reference.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talnevio.chipsim.Interface']/interface[@name='IJavaDevice']"
	[Register ("com/talnevio/chipsim/Interface/IJavaDevice", "", "Com.Talnevio.Chipsim.Interface.IJavaDeviceInvoker")]
	public partial interface IJavaDevice : global::Com.Talnevio.Chipsim.Interface.IAPDUInterface, global::Com.Talnevio.Chipsim.Interface.IDeviceInterface
	{
		/// <summary>
		/// Register connects Java's open(String,int) returning boolean to
		/// GetOpen_Ljava_lang_String_IHandler on IJavaDeviceInvoker in the talnevio assembly;
		/// implementers get both parameters through n_Open_Ljava_lang_String_I.
		/// </summary>
		[Register ("open", "(Ljava/lang/String;I)Z", "GetOpen_Ljava_lang_String_IHandler:Com.Talnevio.Chipsim.Interface.IJavaDeviceInvoker, talnevio")]
		bool Open (string p0, int p1);
	}

	[global::Android.Runtime.Register ("com/talnevio/chipsim/Interface/IJavaDevice", DoNotGenerateAcw=true)]
	internal class IJavaDeviceInvoker : global::Java.Lang.Object, IJavaDevice {
		/// <summary>
		/// Keyed to the Java interface, not the implementing class; java_class_ref below comes from
		/// it and is used only for the instance check in Validate.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/Interface/IJavaDevice", typeof (IJavaDeviceInvoker));

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Unlike java_class_ref, this returns class_ref, the runtime class of the wrapped object
		/// captured in the constructor.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference owned by this invoker, created in the constructor and released in
		/// Dispose; every method ID below is looked up on it.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Wraps a handle as IJavaDevice through the runtime's object lookup; transfer decides
		/// whether the caller's reference is taken over.
		/// </summary>
		public static IJavaDevice GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IJavaDevice> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the base constructor call, so a handle whose object does not implement the
		/// Java interface throws InvalidCastException naming its actual class before any peer is
		/// set up.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.talnevio.chipsim.Interface.IJavaDevice"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Zeroing class_ref after deletion means a second Dispose skips DeleteGlobalRef; the
			// base Dispose runs after the class reference is gone.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IJavaDeviceInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference; it is promoted to a global one so it
			// outlives this call, and the local one is deleted at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}
		/// <summary>
		/// Shared by all invokers and filled once by GetOpen_Ljava_lang_String_IHandler, the
		/// handler name the Register attribute on Open refers to.
		/// </summary>
		static Delegate cb_open_Ljava_lang_String_I;
#pragma warning disable 0169
		static Delegate GetOpen_Ljava_lang_String_IHandler ()
		{
			if (cb_open_Ljava_lang_String_I == null)
				cb_open_Ljava_lang_String_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_Z) n_Open_Ljava_lang_String_I);
			return cb_open_Ljava_lang_String_I;
		}

		/// <summary>
		/// Java-to-managed entry for open: the string is copied with DoNotTransfer because the Java
		/// caller owns native_p0, and the boolean result is returned unchanged.
		/// </summary>
		static bool n_Open_Ljava_lang_String_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, int p1)
		{
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.Open (p0, p1);
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Zero until the first Open call on this instance; later calls reuse it, and each invoker
		/// keeps its own copy.
		/// </summary>
		IntPtr id_open_Ljava_lang_String_I;
		public unsafe bool Open (string p0, int p1)
		{
			// Looked up on class_ref, the object's concrete class, using the exact Java name and
			// signature; both must match the Java method for the lookup to succeed.
			if (id_open_Ljava_lang_String_I == IntPtr.Zero)
				id_open_Ljava_lang_String_I = JNIEnv.GetMethodID (class_ref, "open", "(Ljava/lang/String;I)Z");
			// The Java string is deleted only after CallBooleanMethod returns, since the callee
			// reads it during the call.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			bool __ret = JNIEnv.CallBooleanMethod  (((global::Java.Lang.Object) this).Handle, id_open_Ljava_lang_String_I, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			return __ret;
		}

		static Delegate cb_iccCloseLogicalChannel_II;
#pragma warning disable 0169
		static Delegate GetIccCloseLogicalChannel_IIHandler ()
		{
			if (cb_iccCloseLogicalChannel_II == null)
				cb_iccCloseLogicalChannel_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_Z) n_IccCloseLogicalChannel_II);
			return cb_iccCloseLogicalChannel_II;
		}

		/// <summary>
		/// Both ints pass straight through, and the cast selects IccCloseLogicalChannel from
		/// IAPDUInterface, which declares it.
		/// </summary>
		static bool n_IccCloseLogicalChannel_II (IntPtr jnienv, IntPtr native__this, int p0, int p1)
		{
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			bool __ret = ((global::Com.Talnevio.Chipsim.Interface.IAPDUInterface) __this).IccCloseLogicalChannel (p0, p1);
			return __ret;
		}
#pragma warning restore 0169

		IntPtr id_iccCloseLogicalChannel_II;
		public unsafe bool IccCloseLogicalChannel (int p0, int p1)
		{
			if (id_iccCloseLogicalChannel_II == IntPtr.Zero)
				id_iccCloseLogicalChannel_II = JNIEnv.GetMethodID (class_ref, "iccCloseLogicalChannel", "(II)Z");
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			bool __ret = JNIEnv.CallBooleanMethod  (((global::Java.Lang.Object) this).Handle, id_iccCloseLogicalChannel_II, __args);
			return __ret;
		}

		static Delegate cb_iccOpenLogicalChannel_ILjava_lang_String_I;
#pragma warning disable 0169
		static Delegate GetIccOpenLogicalChannel_ILjava_lang_String_IHandler ()
		{
			if (cb_iccOpenLogicalChannel_ILjava_lang_String_I == null)
				cb_iccOpenLogicalChannel_ILjava_lang_String_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPILI_L) n_IccOpenLogicalChannel_ILjava_lang_String_I);
			return cb_iccOpenLogicalChannel_ILjava_lang_String_I;
		}

		static IntPtr n_IccOpenLogicalChannel_ILjava_lang_String_I (IntPtr jnienv, IntPtr native__this, int p0, IntPtr native_p1, int p2)
		{
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			byte[] __ret = ((global::Com.Talnevio.Chipsim.Interface.IAPDUInterface) __this).IccOpenLogicalChannel (p0, p1, p2);
			// The managed byte[] result is copied into a new Java byte array by NewArray and
			// returned as its reference.
			return JNIEnv.NewArray (__ret);
		}
#pragma warning restore 0169

		IntPtr id_iccOpenLogicalChannel_ILjava_lang_String_I;
		public unsafe byte[] IccOpenLogicalChannel (int p0, string p1, int p2)
		{
			if (id_iccOpenLogicalChannel_ILjava_lang_String_I == IntPtr.Zero)
				id_iccOpenLogicalChannel_ILjava_lang_String_I = JNIEnv.GetMethodID (class_ref, "iccOpenLogicalChannel", "(ILjava/lang/String;I)[B");
			IntPtr native_p1 = JNIEnv.NewString (p1);
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (p2);
			// CallObjectMethod returns a local reference to a Java byte[]; GetArray with
			// TransferLocalRef copies it into a managed byte array and takes over that reference,
			// and only then is the argument string deleted.
			byte[] __ret = (byte[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_iccOpenLogicalChannel_ILjava_lang_String_I, __args), JniHandleOwnership.TransferLocalRef, typeof (byte));
			JNIEnv.DeleteLocalRef (native_p1);
			return __ret;
		}

		static Delegate cb_iccReset_I;
#pragma warning disable 0169
		static Delegate GetIccReset_IHandler ()
		{
			if (cb_iccReset_I == null)
				cb_iccReset_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_IccReset_I);
			return cb_iccReset_I;
		}

		static void n_IccReset_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			// No result to return; p0 is passed through as received.
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			((global::Com.Talnevio.Chipsim.Interface.IAPDUInterface) __this).IccReset (p0);
		}
#pragma warning restore 0169

		IntPtr id_iccReset_I;
		public unsafe void IccReset (int p0)
		{
			if (id_iccReset_I == IntPtr.Zero)
				id_iccReset_I = JNIEnv.GetMethodID (class_ref, "iccReset", "(I)V");
			// One slot, since iccReset takes a single int.
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_iccReset_I, __args);
		}

		static Delegate cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
#pragma warning disable 0169
		static Delegate GetIccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_Handler ()
		{
			if (cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ == null)
				cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIIIIIIIL_L) n_IccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_);
			return cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
		}

		/// <summary>
		/// Eight arguments arrive in signature order: seven ints passed unchanged and one string
		/// reference, which is converted into p7 before the call.
		/// </summary>
		static IntPtr n_IccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, int p0, int p1, int p2, int p3, int p4, int p5, int p6, IntPtr native_p7)
		{
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p7 = JNIEnv.GetString (native_p7, JniHandleOwnership.DoNotTransfer);
			byte[] __ret = ((global::Com.Talnevio.Chipsim.Interface.IAPDUInterface) __this).IccTransmitApduLogicalChannel (p0, p1, p2, p3, p4, p5, p6, p7);
			return JNIEnv.NewArray (__ret);
		}
#pragma warning restore 0169

		IntPtr id_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
		public unsafe byte[] IccTransmitApduLogicalChannel (int p0, int p1, int p2, int p3, int p4, int p5, int p6, string p7)
		{
			if (id_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ == IntPtr.Zero)
				id_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ = JNIEnv.GetMethodID (class_ref, "iccTransmitApduLogicalChannel", "(IIIIIIILjava/lang/String;)[B");
			IntPtr native_p7 = JNIEnv.NewString (p7);
			// Slots 0 to 6 hold the seven ints and slot 7 the string reference, matching
			// (IIIIIIILjava/lang/String;)[B; any other order would send values to the wrong Java
			// parameters.
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [8];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			__args [3] = new JValue (p3);
			__args [4] = new JValue (p4);
			__args [5] = new JValue (p5);
			__args [6] = new JValue (p6);
			__args [7] = new JValue (native_p7);
			byte[] __ret = (byte[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_, __args), JniHandleOwnership.TransferLocalRef, typeof (byte));
			JNIEnv.DeleteLocalRef (native_p7);
			return __ret;
		}

		static Delegate cb_getDeviceInfo;
#pragma warning disable 0169
		static Delegate GetGetDeviceInfoHandler ()
		{
			if (cb_getDeviceInfo == null)
				cb_getDeviceInfo = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDeviceInfo);
			return cb_getDeviceInfo;
		}

		static IntPtr n_GetDeviceInfo (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// DeviceInfo belongs to IDeviceInterface, hence the cast; the managed result goes back
			// to Java as a new local reference.
			return JNIEnv.ToLocalJniHandle (((global::Com.Talnevio.Chipsim.Interface.IDeviceInterface) __this).DeviceInfo);
		}
#pragma warning restore 0169

		IntPtr id_getDeviceInfo;
		public unsafe global::Com.Talnevio.Chipsim.Model.DeviceInfo DeviceInfo {
			get {
				if (id_getDeviceInfo == IntPtr.Zero)
					id_getDeviceInfo = JNIEnv.GetMethodID (class_ref, "getDeviceInfo", "()Lcom/talnevio/chipsim/model/DeviceInfo;");
				// No arguments, so the overload without an argument array is used; the local
				// reference returned is given to GetObject with TransferLocalRef.
				return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.DeviceInfo> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_getDeviceInfo), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_close;
#pragma warning disable 0169
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Close);
			return cb_close;
		}

		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			// Routes Java's close() to the Close declared by IDeviceInterface.
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			((global::Com.Talnevio.Chipsim.Interface.IDeviceInterface) __this).Close ();
		}
#pragma warning restore 0169

		IntPtr id_close;
		public unsafe void Close ()
		{
			if (id_close == IntPtr.Zero)
				id_close = JNIEnv.GetMethodID (class_ref, "close", "()V");
			// Calls close() on the wrapped object through class_ref's method ID, which stays valid
			// until Dispose releases class_ref.
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_close);
		}

		static Delegate cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetNotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLL_V) n_NotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_);
			return cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
		}

		static void n_NotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Each of the four string references is copied with DoNotTransfer and passed on in the
			// same order.
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			string p3 = JNIEnv.GetString (native_p3, JniHandleOwnership.DoNotTransfer);
			((global::Com.Talnevio.Chipsim.Interface.IDeviceInterface) __this).NotifyDevice (p0, p1, p2, p3);
		}
#pragma warning restore 0169

		IntPtr id_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
		public unsafe void NotifyDevice (string p0, string p1, string p2, string p3)
		{
			if (id_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "notifyDevice", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
			// All four Java strings are created before the argument array is filled and deleted
			// only after CallVoidMethod returns.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			IntPtr native_p2 = JNIEnv.NewString (p2);
			IntPtr native_p3 = JNIEnv.NewString (p3);
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [4];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (native_p2);
			__args [3] = new JValue (native_p3);
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
			JNIEnv.DeleteLocalRef (native_p2);
			JNIEnv.DeleteLocalRef (native_p3);
		}

		static Delegate cb_resetModem;
#pragma warning disable 0169
		static Delegate GetResetModemHandler ()
		{
			if (cb_resetModem == null)
				cb_resetModem = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_ResetModem);
			return cb_resetModem;
		}

		static void n_ResetModem (IntPtr jnienv, IntPtr native__this)
		{
			// Routes Java's resetModem() to the member declared by IDeviceInterface.
			global::Com.Talnevio.Chipsim.Interface.IJavaDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IJavaDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			((global::Com.Talnevio.Chipsim.Interface.IDeviceInterface) __this).ResetModem ();
		}
#pragma warning restore 0169

		IntPtr id_resetModem;
		public unsafe void ResetModem ()
		{
			// Same lazy lookup as the other methods: the first call fills id_resetModem, and later
			// calls on this instance reuse it.
			if (id_resetModem == IntPtr.Zero)
				id_resetModem = JNIEnv.GetMethodID (class_ref, "resetModem", "()V");
			JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_resetModem);
		}

	}

}
