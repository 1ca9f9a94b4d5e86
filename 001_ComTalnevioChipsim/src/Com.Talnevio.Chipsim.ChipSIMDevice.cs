/*
 * Exposes the Java class com/talnevio/chipsim/ChipSIMDevice to managed code through JNI, and lets
 * managed subclasses override its methods when Java calls them. Each outgoing managed method packs
 * its arguments into a stack-allocated JniArgumentValue array and turns strings into Java local
 * references. It then invokes the Java method through the shared _members table, keyed by name and
 * JNI signature, converts the result, and deletes the local references in a finally block. Calls
 * coming from Java run through one lazily cached delegate per method, which the runtime obtains
 * through the connector name in each Register attribute. The n_ method behind that delegate finds
 * the managed peer for the Java this and calls the managed virtual member, so every path depends
 * on the static _members field.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim {

	/// <summary>
	/// Binds this managed type to the existing Java class name; DoNotGenerateAcw=true stops the
	/// build from producing a Java wrapper class for this type, because the Java class already
	/// exists.
	/// </summary>
	[global::Android.Runtime.Register ("com/talnevio/chipsim/ChipSIMDevice", DoNotGenerateAcw=true)]
	public class ChipSIMDevice : global::Java.Lang.Object, global::Com.Talnevio.Chipsim.Interface.IDeviceInterface {
		/// <summary>
		/// Hides the base class_ref so code in this type gets the JNI class handle of ChipSIMDevice
		/// itself, read from the _members table, rather than that of java.lang.Object.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns this type's member table so that the inherited Java.Lang.Object machinery
		/// resolves method IDs against ChipSIMDevice and not against the base class.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType report this binding's Java class handle and managed
		/// type to the base Object; both come from the same _members instance, so they always
		/// describe the same class.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap a Java object that already exists; transfer states whether
		/// this wrapper takes over the given reference or leaves it with the caller.
		/// </summary>
		protected ChipSIMDevice (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// The descriptor reads as three parameters, an IJavaDevice object, a String and an int,
		/// with a void return; the stackalloc below holds exactly those three values in that order.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "(Lcom/talnevio/chipsim/Interface/IJavaDevice;Ljava/lang/String;I)V", "")]
		public unsafe ChipSIMDevice (global::Com.Talnevio.Chipsim.Interface.IJavaDevice javaDevice, string arg1, int arg2) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle means the Java object already exists and this peer is only being
			// attached to it, for example when Java constructs an instance of a managed subclass;
			// returning here avoids creating a second Java object.
			if (Handle != IntPtr.Zero)
				return;

			// The Java string is created before the try so that the finally block can always
			// delete it, even when the Java constructor throws.
			IntPtr native_arg1 = JNIEnv.NewString (arg1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				// A null javaDevice is passed to Java as a null reference; any other value must be
				// a Java.Lang.Object, or this cast throws InvalidCastException before any Java
				// object is created.
				__args [0] = new JniArgumentValue ((javaDevice == null) ? IntPtr.Zero : ((global::Java.Lang.Object) javaDevice).Handle);
				__args [1] = new JniArgumentValue (native_arg1);
				__args [2] = new JniArgumentValue (arg2);
				// GetType() is passed instead of typeof(ChipSIMDevice) so that a managed subclass
				// gets an instance of its own Java class and not of the base class.
				var __r = JniPeerMembers.InstanceMethods.StartCreateInstance ("(Lcom/talnevio/chipsim/Interface/IJavaDevice;Ljava/lang/String;I)V", GetType (), __args);
				// The handle is set between the start and the finish of creation, so if the Java
				// constructor calls back into an overridden method, the n_ callback can already
				// find this managed peer; TransferLocalRef hands the local reference over to the
				// wrapper.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor with the same argument array, which still holds the
				// local string reference deleted afterwards in the finally block.
				JniPeerMembers.InstanceMethods.FinishCreateInstance ("(Lcom/talnevio/chipsim/Interface/IJavaDevice;Ljava/lang/String;I)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_arg1);
				// Keeps javaDevice reachable until the Java constructor has returned, so its Java
				// handle cannot be released while the call still uses it.
				GC.KeepAlive (javaDevice);
			}
		}


		/// <summary>
		/// Same creation sequence as the constructor above, but the first argument is a Java
		/// String, so both string parameters become local references that the finally block
		/// deletes.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "(Ljava/lang/String;Ljava/lang/String;I)V", "")]
		public unsafe ChipSIMDevice (string nativeDevice, string arg1, int arg2) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			IntPtr native_nativeDevice = JNIEnv.NewString (nativeDevice);
			IntPtr native_arg1 = JNIEnv.NewString (arg1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				// The order of the three entries must match the descriptor
				// (Ljava/lang/String;Ljava/lang/String;I)V: nativeDevice, then arg1, then arg2.
				__args [0] = new JniArgumentValue (native_nativeDevice);
				__args [1] = new JniArgumentValue (native_arg1);
				__args [2] = new JniArgumentValue (arg2);
				var __r = JniPeerMembers.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;Ljava/lang/String;I)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				JniPeerMembers.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;Ljava/lang/String;I)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_nativeDevice);
				JNIEnv.DeleteLocalRef (native_arg1);
			}
		}

		/// <summary>
		/// Reads the value from Java on every access by calling getDeviceInfo with no arguments, so
		/// a null argument pointer is passed; nothing is cached on the managed side.
		/// </summary>
		public unsafe virtual global::Com.Talnevio.Chipsim.Model.DeviceInfo DeviceInfo {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMDevice']/method[@name='getDeviceInfo' and count(parameter)=0]"
			[Register ("getDeviceInfo", "()Lcom/talnevio/chipsim/model/DeviceInfo;", "GetGetDeviceInfoHandler")]
			get {
				const string __id = "getDeviceInfo.()Lcom/talnevio/chipsim/model/DeviceInfo;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// GetObject returns a managed DeviceInfo wrapper for the returned Java object and
				// takes ownership of the local reference.
				return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.DeviceInfo> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Holds the callback delegate after its first creation; it is static, so one delegate
		/// serves every instance.
		/// </summary>
		static Delegate cb_getDeviceInfo;
#pragma warning disable 0169
		/// <summary>
		/// The runtime looks this method up through the connector name GetGetDeviceInfoHandler in
		/// the Register attribute when a managed subclass overrides DeviceInfo, so renaming it
		/// breaks that override.
		/// </summary>
		static Delegate GetGetDeviceInfoHandler ()
		{
			if (cb_getDeviceInfo == null)
				cb_getDeviceInfo = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDeviceInfo);
			return cb_getDeviceInfo;
		}

		/// <summary>
		/// Entry point for calls from Java; the jnienv and native__this pointers come first,
		/// matching the first two type arguments of the delegate above.
		/// </summary>
		static IntPtr n_GetDeviceInfo (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because the reference to this object belongs to the Java
			// caller and must not be released by the wrapper.
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns a fresh local reference to the managed result, which becomes the Java return
			// value; Java then owns that reference.
			return JNIEnv.ToLocalJniHandle (__this.DeviceInfo);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMDevice']/method[@name='close' and count(parameter)=0]"
		[Register ("close", "()V", "GetCloseHandler")]
		public virtual unsafe void Close ()
		{
			// The key joins the Java method name and its descriptor; ()V means no parameters and a
			// void return.
			const string __id = "close.()V";
			try {
				// With no arguments, null stands in for the argument array.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		static Delegate cb_close;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate for n_Close on the first request and returns the cached one on
		/// later requests.
		/// </summary>
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Close);
			return cb_close;
		}

		/// <summary>
		/// Lets Java reach a managed override of Close by turning the Java this into its managed
		/// peer.
		/// </summary>
		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Close ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMDevice']/method[@name='createChipSIMManager' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("createChipSIMManager", "(I)Lcom/talnevio/chipsim/ChipSIMManager;", "GetCreateChipSIMManager_IHandler")]
		public virtual unsafe global::Com.Talnevio.Chipsim.ChipSIMManager CreateChipSIMManager (int slot)
		{
			// The descriptor (I)Lcom/talnevio/chipsim/ChipSIMManager; takes one int and returns a
			// ChipSIMManager object.
			const string __id = "createChipSIMManager.(I)Lcom/talnevio/chipsim/ChipSIMManager;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (slot);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// The local reference to the returned manager passes to the managed wrapper
				// through TransferLocalRef, so no separate delete is needed here.
				return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static Delegate cb_createChipSIMManager_I;
#pragma warning disable 0169
		static Delegate GetCreateChipSIMManager_IHandler ()
		{
			if (cb_createChipSIMManager_I == null)
				cb_createChipSIMManager_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr>) n_CreateChipSIMManager_I);
			return cb_createChipSIMManager_I;
		}

		/// <summary>
		/// Receives slot as a plain int, since JNI passes primitives by value without any
		/// conversion.
		/// </summary>
		static IntPtr n_CreateChipSIMManager_I (IntPtr jnienv, IntPtr native__this, int slot)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the managed manager returned by the override into a local JNI handle for
			// the Java caller.
			return JNIEnv.ToLocalJniHandle (__this.CreateChipSIMManager (slot));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMDevice']/method[@name='iccCloseLogicalChannel' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[Register ("iccCloseLogicalChannel", "(II)Z", "GetIccCloseLogicalChannel_IIHandler")]
		public virtual unsafe bool IccCloseLogicalChannel (int slot, int channel)
		{
			// (II)Z reads as two ints, slot and channel, returning a Java boolean, which is why
			// the boolean invoke variant is used below.
			const string __id = "iccCloseLogicalChannel.(II)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (slot);
				__args [1] = new JniArgumentValue (channel);
				// A primitive boolean comes back directly, so there is no handle to convert or
				// release.
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
			}
		}

		static Delegate cb_iccCloseLogicalChannel_II;
#pragma warning disable 0169
		static Delegate GetIccCloseLogicalChannel_IIHandler ()
		{
			if (cb_iccCloseLogicalChannel_II == null)
				cb_iccCloseLogicalChannel_II = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, int, bool>) n_IccCloseLogicalChannel_II);
			return cb_iccCloseLogicalChannel_II;
		}

		/// <summary>
		/// The bool returned by the managed override goes back to Java as the jboolean result.
		/// </summary>
		static bool n_IccCloseLogicalChannel_II (IntPtr jnienv, IntPtr native__this, int slot, int channel)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IccCloseLogicalChannel (slot, channel);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMDevice']/method[@name='iccOpenLogicalChannel' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='int']]"
		[Register ("iccOpenLogicalChannel", "(ILjava/lang/String;I)[B", "GetIccOpenLogicalChannel_ILjava_lang_String_IHandler")]
		public virtual unsafe byte[] IccOpenLogicalChannel (int slot, string AID, int p2)
		{
			// (ILjava/lang/String;I)[B takes an int, a String and an int and returns a Java byte
			// array.
			const string __id = "iccOpenLogicalChannel.(ILjava/lang/String;I)[B";
			// The AID string becomes a Java local reference, which the finally block deletes once
			// the call has returned.
			IntPtr native_AID = JNIEnv.NewString (AID);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (slot);
				__args [1] = new JniArgumentValue (native_AID);
				__args [2] = new JniArgumentValue (p2);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// GetArray copies the returned Java byte array into a managed byte[] and releases
				// the local reference, because ownership is transferred.
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				JNIEnv.DeleteLocalRef (native_AID);
			}
		}

		static Delegate cb_iccOpenLogicalChannel_ILjava_lang_String_I;
#pragma warning disable 0169
		static Delegate GetIccOpenLogicalChannel_ILjava_lang_String_IHandler ()
		{
			if (cb_iccOpenLogicalChannel_ILjava_lang_String_I == null)
				cb_iccOpenLogicalChannel_ILjava_lang_String_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, IntPtr, int, IntPtr>) n_IccOpenLogicalChannel_ILjava_lang_String_I);
			return cb_iccOpenLogicalChannel_ILjava_lang_String_I;
		}

		/// <summary>
		/// The AID argument arrives as a raw Java string handle and must be converted before the
		/// managed override can use it.
		/// </summary>
		static IntPtr n_IccOpenLogicalChannel_ILjava_lang_String_I (IntPtr jnienv, IntPtr native__this, int slot, IntPtr native_AID, int p2)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// DoNotTransfer leaves the string reference owned by the Java caller.
			string AID = JNIEnv.GetString (native_AID, JniHandleOwnership.DoNotTransfer);
			// NewArray turns the managed byte[] from the override into a new Java byte array to
			// return to Java.
			return JNIEnv.NewArray (__this.IccOpenLogicalChannel (slot, AID, p2));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMDevice']/method[@name='iccTransmitApduLogicalChannel' and count(parameter)=8 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='int'] and parameter[4][@type='int'] and parameter[5][@type='int'] and parameter[6][@type='int'] and parameter[7][@type='int'] and parameter[8][@type='java.lang.String']]"
		[Register ("iccTransmitApduLogicalChannel", "(IIIIIIILjava/lang/String;)[B", "GetIccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_Handler")]
		public virtual unsafe byte[] IccTransmitApduLogicalChannel (int slot, int channel, int cla, int instruction, int p1, int p2, int p3, string data)
		{
			// The descriptor lists seven ints followed by one String, and returns a byte array.
			const string __id = "iccTransmitApduLogicalChannel.(IIIIIIILjava/lang/String;)[B";
			IntPtr native_data = JNIEnv.NewString (data);
			try {
				// Eight entries follow in descriptor order, slot, channel, cla, instruction, p1,
				// p2, p3, then data; swapping any two int entries would still pass JNI checks but
				// send the values to the wrong Java parameters.
				JniArgumentValue* __args = stackalloc JniArgumentValue [8];
				__args [0] = new JniArgumentValue (slot);
				__args [1] = new JniArgumentValue (channel);
				__args [2] = new JniArgumentValue (cla);
				__args [3] = new JniArgumentValue (instruction);
				__args [4] = new JniArgumentValue (p1);
				__args [5] = new JniArgumentValue (p2);
				__args [6] = new JniArgumentValue (p3);
				__args [7] = new JniArgumentValue (native_data);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// The Java byte array result is copied to managed memory, and its local reference
				// is freed through the transfer.
				return (byte[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (byte));
			} finally {
				JNIEnv.DeleteLocalRef (native_data);
			}
		}

		static Delegate cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
#pragma warning disable 0169
		static Delegate GetIccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_Handler ()
		{
			if (cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ == null)
				cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, int, int, int, int, int, int, IntPtr, IntPtr>) n_IccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_);
			return cb_iccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_;
		}

		static IntPtr n_IccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_ (IntPtr jnienv, IntPtr native__this, int slot, int channel, int cla, int instruction, int p1, int p2, int p3, IntPtr native_data)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Only data needs converting, because the other seven arguments are primitive ints.
			string data = JNIEnv.GetString (native_data, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.IccTransmitApduLogicalChannel (slot, channel, cla, instruction, p1, p2, p3, data));
		}
#pragma warning restore 0169

		/// <summary>
		/// (J)V takes one Java long, which is a 64-bit C# long, and returns nothing.
		/// </summary>
		[Register ("nativeClose", "(J)V", "GetNativeClose_JHandler")]
		public unsafe virtual void NativeClose (long p0)
		{
			const string __id = "nativeClose.(J)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// p0 is forwarded unchanged as the jlong argument.
				__args [0] = new JniArgumentValue (p0);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate cb_nativeClose_J;
#pragma warning disable 0169
		static Delegate GetNativeClose_JHandler ()
		{
			if (cb_nativeClose_J == null)
				cb_nativeClose_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_NativeClose_J);
			return cb_nativeClose_J;
		}

		/// <summary>
		/// Forwards the long p0 from Java to the managed NativeClose unchanged.
		/// </summary>
		static void n_NativeClose_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NativeClose (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// (J)Ljava/lang/String; takes a long and returns a Java String.
		/// </summary>
		[Register ("nativeGetDeviceInfo", "(J)Ljava/lang/String;", "GetNativeGetDeviceInfo_JHandler")]
		public unsafe virtual string NativeGetDeviceInfo (long p0)
		{
			const string __id = "nativeGetDeviceInfo.(J)Ljava/lang/String;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// GetString builds a managed string from the returned Java string and releases its
				// local reference.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static Delegate cb_nativeGetDeviceInfo_J;
#pragma warning disable 0169
		static Delegate GetNativeGetDeviceInfo_JHandler ()
		{
			if (cb_nativeGetDeviceInfo_J == null)
				cb_nativeGetDeviceInfo_J = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long, IntPtr>) n_NativeGetDeviceInfo_J);
			return cb_nativeGetDeviceInfo_J;
		}

		static IntPtr n_NativeGetDeviceInfo_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The managed string from the override becomes a new Java string returned to the
			// caller.
			return JNIEnv.NewString (__this.NativeGetDeviceInfo (p0));
		}
#pragma warning restore 0169

		/// <summary>
		/// The descriptor takes a long followed by four Strings and returns void.
		/// </summary>
		[Register ("nativeNotifyDevice", "(JLjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "GetNativeNotifyDevice_JLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler")]
		public unsafe virtual void NativeNotifyDevice (long p0, string p1, string p2, string p3, string p4)
		{
			const string __id = "nativeNotifyDevice.(JLjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V";
			// All four strings are converted before the try, and the finally block deletes each of
			// them whether or not the call succeeds.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			IntPtr native_p2 = JNIEnv.NewString (p2);
			IntPtr native_p3 = JNIEnv.NewString (p3);
			IntPtr native_p4 = JNIEnv.NewString (p4);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				// The long goes in first and the four string references follow in order, matching
				// the descriptor.
				__args [0] = new JniArgumentValue (p0);
				__args [1] = new JniArgumentValue (native_p1);
				__args [2] = new JniArgumentValue (native_p2);
				__args [3] = new JniArgumentValue (native_p3);
				__args [4] = new JniArgumentValue (native_p4);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p1);
				JNIEnv.DeleteLocalRef (native_p2);
				JNIEnv.DeleteLocalRef (native_p3);
				JNIEnv.DeleteLocalRef (native_p4);
			}
		}

		static Delegate cb_nativeNotifyDevice_JLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetNativeNotifyDevice_JLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_nativeNotifyDevice_JLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_nativeNotifyDevice_JLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long, IntPtr, IntPtr, IntPtr, IntPtr>) n_NativeNotifyDevice_JLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_);
			return cb_nativeNotifyDevice_JLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Receives the long directly and the four strings as handles; each string is converted to
		/// managed form, and the Java caller keeps ownership of the originals.
		/// </summary>
		static void n_NativeNotifyDevice_JLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, long p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3, IntPtr native_p4)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			string p3 = JNIEnv.GetString (native_p3, JniHandleOwnership.DoNotTransfer);
			string p4 = JNIEnv.GetString (native_p4, JniHandleOwnership.DoNotTransfer);
			__this.NativeNotifyDevice (p0, p1, p2, p3, p4);
		}
#pragma warning restore 0169

		/// <summary>
		/// (Ljava/lang/String;Ljava/lang/String;I)J takes two Strings and an int and returns a Java
		/// long.
		/// </summary>
		[Register ("nativeOpen", "(Ljava/lang/String;Ljava/lang/String;I)J", "GetNativeOpen_Ljava_lang_String_Ljava_lang_String_IHandler")]
		public unsafe virtual long NativeOpen (string p0, string p1, int p2)
		{
			const string __id = "nativeOpen.(Ljava/lang/String;Ljava/lang/String;I)J";
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_p0);
				__args [1] = new JniArgumentValue (native_p1);
				__args [2] = new JniArgumentValue (p2);
				// The Int64 invoke variant returns the Java long as a C# long with no conversion.
				var __rm = _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		static Delegate cb_nativeOpen_Ljava_lang_String_Ljava_lang_String_I;
#pragma warning disable 0169
		static Delegate GetNativeOpen_Ljava_lang_String_Ljava_lang_String_IHandler ()
		{
			if (cb_nativeOpen_Ljava_lang_String_Ljava_lang_String_I == null)
				cb_nativeOpen_Ljava_lang_String_Ljava_lang_String_I = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, int, long>) n_NativeOpen_Ljava_lang_String_Ljava_lang_String_I);
			return cb_nativeOpen_Ljava_lang_String_Ljava_lang_String_I;
		}

		/// <summary>
		/// The long returned by the managed override is passed straight back to Java.
		/// </summary>
		static long n_NativeOpen_Ljava_lang_String_Ljava_lang_String_I (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, int p2)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			return __this.NativeOpen (p0, p1, p2);
		}
#pragma warning restore 0169

		[Register ("nativeReportDeviceInfo", "(JLjava/lang/String;Ljava/lang/String;)I", "GetNativeReportDeviceInfo_JLjava_lang_String_Ljava_lang_String_Handler")]
		public unsafe virtual int NativeReportDeviceInfo (long p0, string p1, string p2)
		{
			const string __id = "nativeReportDeviceInfo.(JLjava/lang/String;Ljava/lang/String;)I";
			IntPtr native_p1 = JNIEnv.NewString (p1);
			IntPtr native_p2 = JNIEnv.NewString (p2);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (p0);
				__args [1] = new JniArgumentValue (native_p1);
				__args [2] = new JniArgumentValue (native_p2);
				// The Int32 invoke variant returns the Java int directly as the result.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p1);
				JNIEnv.DeleteLocalRef (native_p2);
			}
		}

		static Delegate cb_nativeReportDeviceInfo_JLjava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetNativeReportDeviceInfo_JLjava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_nativeReportDeviceInfo_JLjava_lang_String_Ljava_lang_String_ == null)
				cb_nativeReportDeviceInfo_JLjava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long, IntPtr, IntPtr, int>) n_NativeReportDeviceInfo_JLjava_lang_String_Ljava_lang_String_);
			return cb_nativeReportDeviceInfo_JLjava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts both string handles, then returns the override's int to Java unchanged.
		/// </summary>
		static int n_NativeReportDeviceInfo_JLjava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, long p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_p2, JniHandleOwnership.DoNotTransfer);
			return __this.NativeReportDeviceInfo (p0, p1, p2);
		}
#pragma warning restore 0169

		/// <summary>
		/// Follows the same (J)V pattern as NativeClose, with one long argument and no result.
		/// </summary>
		[Register ("nativeResetModem", "(J)V", "GetNativeResetModem_JHandler")]
		public unsafe virtual void NativeResetModem (long p0)
		{
			const string __id = "nativeResetModem.(J)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate cb_nativeResetModem_J;
#pragma warning disable 0169
		static Delegate GetNativeResetModem_JHandler ()
		{
			if (cb_nativeResetModem_J == null)
				cb_nativeResetModem_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_NativeResetModem_J);
			return cb_nativeResetModem_J;
		}

		/// <summary>
		/// Lets Java reach a managed override of NativeResetModem, forwarding p0 unchanged.
		/// </summary>
		static void n_NativeResetModem_J (IntPtr jnienv, IntPtr native__this, long p0)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NativeResetModem (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Four Strings in, void out; unlike NativeNotifyDevice, there is no leading long argument.
		/// </summary>
		[Register ("notifyDevice", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "GetNotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler")]
		public unsafe virtual void NotifyDevice (string operation, string status, string message, string imsi)
		{
			const string __id = "notifyDevice.(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V";
			// The four Java strings are created in parameter order, and each one is deleted in the
			// finally block after the call.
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
				// The void invoke variant discards any result; Java exceptions are not caught here
				// and pass to the managed caller after the finally block has cleaned up.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_operation);
				JNIEnv.DeleteLocalRef (native_status);
				JNIEnv.DeleteLocalRef (native_message);
				JNIEnv.DeleteLocalRef (native_imsi);
			}
		}

		static Delegate cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetNotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_NotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_);
			return cb_notifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts each of the four string handles from Java before calling the managed
		/// NotifyDevice.
		/// </summary>
		static void n_NotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_operation, IntPtr native_status, IntPtr native_message, IntPtr native_imsi)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string operation = JNIEnv.GetString (native_operation, JniHandleOwnership.DoNotTransfer);
			string status = JNIEnv.GetString (native_status, JniHandleOwnership.DoNotTransfer);
			string message = JNIEnv.GetString (native_message, JniHandleOwnership.DoNotTransfer);
			string imsi = JNIEnv.GetString (native_imsi, JniHandleOwnership.DoNotTransfer);
			__this.NotifyDevice (operation, status, message, imsi);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMDevice']/method[@name='reset' and count(parameter)=0]"
		[Register ("reset", "()V", "GetResetHandler")]
		public virtual unsafe void Reset ()
		{
			// Invokes the parameterless Java reset method with a null argument pointer.
			const string __id = "reset.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		static Delegate cb_reset;
#pragma warning disable 0169
		static Delegate GetResetHandler ()
		{
			if (cb_reset == null)
				cb_reset = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Reset);
			return cb_reset;
		}

		/// <summary>
		/// Lets Java reach a managed override of Reset.
		/// </summary>
		static void n_Reset (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Reset ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMDevice']/method[@name='resetModem' and count(parameter)=0]"
		[Register ("resetModem", "()V", "GetResetModemHandler")]
		public virtual unsafe void ResetModem ()
		{
			// ()V again means no arguments and a void return.
			const string __id = "resetModem.()V";
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
			} finally {
			}
		}

		static Delegate cb_resetModem;
#pragma warning disable 0169
		static Delegate GetResetModemHandler ()
		{
			if (cb_resetModem == null)
				cb_resetModem = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ResetModem);
			return cb_resetModem;
		}

		/// <summary>
		/// Lets Java reach a managed override of ResetModem.
		/// </summary>
		static void n_ResetModem (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talnevio.Chipsim.ChipSIMDevice __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMDevice> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ResetModem ();
		}
#pragma warning restore 0169

		/// <summary>
		/// One static member table for the type, created from the Java class name and the managed
		/// type; every invoke and property above resolves its method IDs through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/ChipSIMDevice", typeof (ChipSIMDevice));
	}
}
