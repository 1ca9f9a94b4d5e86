/*
 * Exposes a Java object that implements the IAPDUInterface Java interface to managed code through
 * JNI, and routes calls from Java into a managed implementation the other way. Each outgoing call
 * looks up its JNI method ID on first use against the object's concrete class, packs the arguments
 * into a stack-allocated JValue array, and converts any returned Java byte array into a managed
 * one. Incoming calls go through lazily cached static delegates. These find the managed peer for
 * the Java `this` and forward the arguments. The class reference that every lookup needs is taken
 * in the constructor and released in Dispose.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	/// <summary>
	/// The Register attribute maps this type to the Java interface name, and DoNotGenerateAcw stops
	/// a Java callable wrapper from being produced for it.
	/// </summary>
	[global::Android.Runtime.Register ("com/talnevio/chipsim/Interface/IAPDUInterface", DoNotGenerateAcw=true)]
	internal class IAPDUInterfaceInvoker : global::Java.Lang.Object, global::Com.Talnevio.Chipsim.Interface.IAPDUInterface {
		/// <summary>
		/// This per-type member cache is keyed by the Java interface name, and java_class_ref reads
		/// the interface class from it, which Validate uses.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/Interface/IAPDUInterface", typeof (IAPDUInterfaceInvoker));
		/// <summary>
		/// Holds a global reference to the wrapped instance's concrete Java class rather than the
		/// interface. Every method ID lookup below depends on it, and it is zero after Dispose.
		/// </summary>
		global::System.IntPtr class_ref;

		static global::System.IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public static global::Com.Talnevio.Chipsim.Interface.IAPDUInterface? GetObject (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IAPDUInterface> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor stores the handle, so a handle of the wrong Java type
		/// throws InvalidCastException before the wrapper takes ownership of it.
		/// </summary>
		static global::System.IntPtr Validate (global::System.IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new global::System.InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.talnevio.chipsim.Interface.IAPDUInterface"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Zeroing the field after the delete means a second Dispose call skips DeleteGlobalRef
			// instead of freeing the same reference twice.
			if (this.class_ref != global::System.IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = global::System.IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IAPDUInterfaceInvoker (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that is valid only in the current JNI
			// frame. It is promoted to a global reference so later calls can use it, then the
			// local one is freed.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// This delegate is shared by all instances and built on first request. It wraps the static
		/// n_ method that Java calls.
		/// </summary>
		static Delegate? cb_iccCloseLogicalChannel_II;
#pragma warning disable 0169
		static Delegate GetIccCloseLogicalChannel_IIHandler ()
		{
			if (cb_iccCloseLogicalChannel_II == null)
				cb_iccCloseLogicalChannel_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_Z) n_IccCloseLogicalChannel_II);
			return cb_iccCloseLogicalChannel_II;
		}

		static bool n_IccCloseLogicalChannel_II (IntPtr jnienv, IntPtr native__this, int p0, int p1)
		{
			// DoNotTransfer is used because the Java side keeps ownership of the `this` reference
			// it passes in.
			Com.Talnevio.Chipsim.Interface.IAPDUInterface? __this = global::Java.Lang.Object.GetObject<Com.Talnevio.Chipsim.Interface.IAPDUInterface> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IccCloseLogicalChannel (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_iccCloseLogicalChannel_II;
		public unsafe bool IccCloseLogicalChannel (int p0, int p1)
		{
			// The ID is cached per instance after the first call. The signature (II)Z means two
			// ints in and a boolean back.
			if (id_iccCloseLogicalChannel_II == IntPtr.Zero)
				id_iccCloseLogicalChannel_II = JNIEnv.GetMethodID (class_ref, "iccCloseLogicalChannel", "(II)Z");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// The cast to Java.Lang.Object selects the JNI handle of the wrapped Java instance as
			// the call target.
			var __rESULT = JNIEnv.CallBooleanMethod (((global::Java.Lang.Object) this).Handle, id_iccCloseLogicalChannel_II, __args);
			return __rESULT;
		}

		static Delegate? cb_iccOpenLogicalChannel_ILjava_lang_String_I;
#pragma warning disable 0169
		static Delegate GetIccOpenLogicalChannel_ILjava_lang_String_IHandler ()
		{
			if (cb_iccOpenLogicalChannel_ILjava_lang_String_I == null)
				cb_iccOpenLogicalChannel_ILjava_lang_String_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPILI_L) n_IccOpenLogicalChannel_ILjava_lang_String_I);
			return cb_iccOpenLogicalChannel_ILjava_lang_String_I;
		}

		static IntPtr n_IccOpenLogicalChannel_ILjava_lang_String_I (IntPtr jnienv, IntPtr native__this, int p0, IntPtr native_p1, int p2)
		{
			Com.Talnevio.Chipsim.Interface.IAPDUInterface? __this = global::Java.Lang.Object.GetObject<Com.Talnevio.Chipsim.Interface.IAPDUInterface> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The Java string is copied into a managed string without taking ownership of the
			// incoming reference, and the managed byte[] result is copied into a new Java array
			// for the return.
			string? p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.IccOpenLogicalChannel (p0, p1, p2));
		}
#pragma warning restore 0169

		IntPtr id_iccOpenLogicalChannel_ILjava_lang_String_I;
		public unsafe byte[] IccOpenLogicalChannel (int p0, string? p1, int p2)
		{
			if (id_iccOpenLogicalChannel_ILjava_lang_String_I == IntPtr.Zero)
				id_iccOpenLogicalChannel_ILjava_lang_String_I = JNIEnv.GetMethodID (class_ref, "iccOpenLogicalChannel", "(ILjava/lang/String;I)[B");
			// NewString creates a local reference that must be passed by handle and freed after
			// the call returns.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (p2);
			// With TransferLocalRef, GetArray takes ownership of the returned local array
			// reference and copies its contents into a managed byte[].
			var __rESULT = (byte[]?) JNIEnv.GetArray (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_iccOpenLogicalChannel_ILjava_lang_String_I, __args), JniHandleOwnership.TransferLocalRef, typeof (byte));
			JNIEnv.DeleteLocalRef (native_p1);
			return __rESULT;
		}

		static Delegate? cb_iccReset_I;
#pragma warning disable 0169
		static Delegate GetIccReset_IHandler ()
		{
			if (cb_iccReset_I == null)
				cb_iccReset_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_IccReset_I);
			return cb_iccReset_I;
		}

		/// <summary>
		/// Entry point from Java for IccReset. It has no return value, so nothing is converted
		/// back.
		/// </summary>
		static void n_IccReset_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			Com.Talnevio.Chipsim.Interface.IAPDUInterface? __this = global::Java.Lang.Object.GetObject<Com.Talnevio.Chipsim.Interface.IAPDUInterface> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.IccReset (p0);
		}
#pragma warning restore 0169

		IntPtr id_iccReset_I;
		public unsafe void IccReset (int p0)
		{
			if (id_iccReset_I == IntPtr.Zero)
				id_iccReset_I = JNIEnv.GetMethodID (class_ref, "iccReset", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_iccReset_I, __args);
		}

		static Delegate? cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
#pragma warning disable 0169
		static Delegate GetIccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_Handler ()
		{
			if (cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ == null)
				cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIIIIIIIL_L) n_IccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_);
			return cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
		}

		/// <summary>
		/// The seven int arguments pass through unchanged, and only the trailing string is
		/// converted before forwarding.
		/// </summary>
		static IntPtr n_IccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, int p0, int p1, int p2, int p3, int p4, int p5, int p6, IntPtr native_p7)
		{
			Com.Talnevio.Chipsim.Interface.IAPDUInterface? __this = global::Java.Lang.Object.GetObject<Com.Talnevio.Chipsim.Interface.IAPDUInterface> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? p7 = JNIEnv.GetString (native_p7, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.IccTransmitApduLogicalChannel (p0, p1, p2, p3, p4, p5, p6, p7));
		}
#pragma warning restore 0169

		IntPtr id_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
		public unsafe byte[] IccTransmitApduLogicalChannel (int p0, int p1, int p2, int p3, int p4, int p5, int p6, string? p7)
		{
			if (id_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ == IntPtr.Zero)
				id_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ = JNIEnv.GetMethodID (class_ref, "iccTransmitApduLogicalChannel", "(IIIIIIILjava/lang/String;)[B");
			IntPtr native_p7 = JNIEnv.NewString (p7);
			JValue* __args = stackalloc JValue [8];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			__args [3] = new JValue (p3);
			__args [4] = new JValue (p4);
			__args [5] = new JValue (p5);
			__args [6] = new JValue (p6);
			// The string goes in the last of the eight slots as a JNI local reference, matching
			// its position in the method signature.
			__args [7] = new JValue (native_p7);
			var __rESULT = (byte[]?) JNIEnv.GetArray (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_, __args), JniHandleOwnership.TransferLocalRef, typeof (byte));
			// The string's local reference is freed only after GetArray has finished with the
			// result.
			JNIEnv.DeleteLocalRef (native_p7);
			return __rESULT;
		}
	}
}
