/*
 * Wraps a Java APNInfo object that holds seven strings. Managed code builds one with the
 * seven-string constructor and reads each value through a property that calls the matching Java
 * getter by name and JNI signature. All of these calls go through the shared static _members
 * table, which is keyed by the Java class name in the Register attribute. The n_ callbacks run the
 * other way: when Java calls a getter on an object whose Java class comes from a managed subclass,
 * the runtime reaches the managed property through the connector named in that getter's Register
 * attribute. Every JNI local reference made here is deleted, returned to Java, or taken over by a
 * wrapper before its method ends.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Model {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/model/APNInfo", DoNotGenerateAcw=true)]
	public class APNInfo : global::Java.Lang.Object {

		/// <summary>
		/// Raw handle of the Java class, read from _members, for code that needs the jclass itself
		/// rather than a wrapper.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the shared member table to the base Java.Lang.Object, so lookups for this instance
		/// resolve against the APNInfo class.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "HAA302:Virtual or interface call in constructor", Justification = "Sadly Android.Views.View is an OH NO")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Warning", "XA0136", Justification = "We're overriding the appropriate constructor, trimmer just isn't able to detect it as used.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Warning", "XA4212", Justification = "We're overriding the appropriate constructor, trimmer just isn't able to detect it as used.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Trimming", "IL2115", Justification = "We're overriding the appropriate constructor, trimmer just isn't able to detect it as used.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("AOT", "IL3050", Justification = "We're overriding the appropriate constructor, trimmer just isn't able to detect it as used.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// Together with ThresholdType, this lets the runtime compare the instance's real type with
		/// APNInfo and tell a plain wrapper from a managed subclass when it makes calls.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Warning", "XA4212", Justification = "We're overriding the appropriate constructor, trimmer just isn't able to detect it as used.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("AOT", "IL3050", Justification = "We're overriding the appropriate constructor, trimmer just isn't able to detect it as used.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Warning", "XA4212", Justification = "We're overriding the appropriate constructor, trimmer just isn't able to detect it as used.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("AOT", "IL3050", Justification = "We're overriding the appropriate constructor, trimmer just isn't able to detect it as used.")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a Java object that already exists; transfer says whether this wrapper takes over
		/// the given reference or leaves it with the caller.
		/// </summary>
		protected APNInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Binds to com/talnevio/chipsim/model/APNInfo; the string must match the Register attribute
		/// on the class.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/talnevio/chipsim/model/APNInfo", typeof (APNInfo));
		/// <summary>
		/// Cached delegate for Java-to-managed calls of getAPN. It is held in a static field so
		/// that the delegate given to JNI stays reachable and is not collected.
		/// </summary>
		static Delegate cb_getAPN;
#pragma warning disable 0169
		/// <summary>
		/// Connector named in the APN getter's Register attribute. It builds the delegate on the
		/// first request and returns the same one on every later request.
		/// </summary>
		static Delegate GetGetAPNHandler ()
		{
			if (cb_getAPN == null)
				cb_getAPN = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetAPN);
			return cb_getAPN;
		}

		/// <summary>
		/// Runs when Java calls getAPN. It finds the managed peer for native__this without taking
		/// over that reference, reads the virtual APN property so that a managed override supplies
		/// the value, and returns a new local JNI string as the Java result.
		/// </summary>
		static IntPtr n_GetAPN (IntPtr jnienv, IntPtr native__this)
		{
			APNInfo __this = global::Java.Lang.Object.GetObject<APNInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.APN);
		}
#pragma warning restore 0169

		/// <summary>
		/// Same pattern as getAPN, here serving Java calls of getAuthType.
		/// </summary>
		static Delegate cb_getAuthType;
#pragma warning disable 0169
		static Delegate GetGetAuthTypeHandler ()
		{
			if (cb_getAuthType == null)
				cb_getAuthType = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetAuthType);
			return cb_getAuthType;
		}

		/// <summary>
		/// The value comes from the virtual AuthType property, so a subclass override is what Java
		/// receives.
		/// </summary>
		static IntPtr n_GetAuthType (IntPtr jnienv, IntPtr native__this)
		{
			APNInfo __this = global::Java.Lang.Object.GetObject<APNInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.AuthType);
		}
#pragma warning restore 0169

		/// <summary>
		/// Callback cache for getDialNum, filled on first use by the handler below.
		/// </summary>
		static Delegate cb_getDialNum;
#pragma warning disable 0169
		static Delegate GetGetDialNumHandler ()
		{
			if (cb_getDialNum == null)
				cb_getDialNum = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDialNum);
			return cb_getDialNum;
		}

		/// <summary>
		/// DoNotTransfer leaves native__this owned by the Java caller; only the returned string is
		/// a new reference.
		/// </summary>
		static IntPtr n_GetDialNum (IntPtr jnienv, IntPtr native__this)
		{
			APNInfo __this = global::Java.Lang.Object.GetObject<APNInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.DialNum);
		}
#pragma warning restore 0169

		/// <summary>
		/// Callback cache for getNetType.
		/// </summary>
		static Delegate cb_getNetType;
#pragma warning disable 0169
		static Delegate GetGetNetTypeHandler ()
		{
			if (cb_getNetType == null)
				cb_getNetType = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetNetType);
			return cb_getNetType;
		}

		static IntPtr n_GetNetType (IntPtr jnienv, IntPtr native__this)
		{
			APNInfo __this = global::Java.Lang.Object.GetObject<APNInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.NetType);
		}
#pragma warning restore 0169

		/// <summary>
		/// Callback cache for getPdpType.
		/// </summary>
		static Delegate cb_getPdpType;
#pragma warning disable 0169
		static Delegate GetGetPdpTypeHandler ()
		{
			if (cb_getPdpType == null)
				cb_getPdpType = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetPdpType);
			return cb_getPdpType;
		}

		static IntPtr n_GetPdpType (IntPtr jnienv, IntPtr native__this)
		{
			APNInfo __this = global::Java.Lang.Object.GetObject<APNInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.PdpType);
		}
#pragma warning restore 0169

		/// <summary>
		/// Callback cache for getUserName.
		/// </summary>
		static Delegate cb_getUserName;
#pragma warning disable 0169
		static Delegate GetGetUserNameHandler ()
		{
			if (cb_getUserName == null)
				cb_getUserName = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetUserName);
			return cb_getUserName;
		}

		static IntPtr n_GetUserName (IntPtr jnienv, IntPtr native__this)
		{
			APNInfo __this = global::Java.Lang.Object.GetObject<APNInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.UserName);
		}
#pragma warning restore 0169

		/// <summary>
		/// Callback cache for getUserPass, built the same way as the others.
		/// </summary>
		static Delegate cb_getUserPass;
#pragma warning disable 0169
		static Delegate GetGetUserPassHandler ()
		{
			if (cb_getUserPass == null)
				cb_getUserPass = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetUserPass);
			return cb_getUserPass;
		}

		static IntPtr n_GetUserPass (IntPtr jnienv, IntPtr native__this)
		{
			APNInfo __this = global::Java.Lang.Object.GetObject<APNInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.UserPass);
		}
#pragma warning restore 0169

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']/constructor[@name='APNInfo' and count(parameter)=7 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='java.lang.String'] and parameter[6][@type='java.lang.String'] and parameter[7][@type='java.lang.String']]"
		[Register (".ctor", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "")]
		public unsafe APNInfo (string APN, string userName, string userPass, string authType, string dialNum, string netType, string pdpType) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// JNI signature of the Java constructor: seven String parameters and a void return.
			// The argument array below must follow this exact order.
			const string __id = "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V";

			// A handle that is already present means a Java object is attached to this peer, so
			// creating a second one is skipped.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Each managed string becomes a JNI local reference. The finally block deletes all
			// seven, so none of them outlives this constructor.
			IntPtr native_APN = JNIEnv.NewString (APN);
			IntPtr native_userName = JNIEnv.NewString (userName);
			IntPtr native_userPass = JNIEnv.NewString (userPass);
			IntPtr native_authType = JNIEnv.NewString (authType);
			IntPtr native_dialNum = JNIEnv.NewString (dialNum);
			IntPtr native_netType = JNIEnv.NewString (netType);
			IntPtr native_pdpType = JNIEnv.NewString (pdpType);
			try {
				// There are seven stack slots, filled in parameter order: APN, userName, userPass,
				// authType, dialNum, netType, pdpType. Swapping two slots would pass those values
				// to the wrong Java parameters without any error.
				JniArgumentValue* __args = stackalloc JniArgumentValue [7];
				__args [0] = new JniArgumentValue (native_APN);
				__args [1] = new JniArgumentValue (native_userName);
				__args [2] = new JniArgumentValue (native_userPass);
				__args [3] = new JniArgumentValue (native_authType);
				__args [4] = new JniArgumentValue (native_dialNum);
				__args [5] = new JniArgumentValue (native_netType);
				__args [6] = new JniArgumentValue (native_pdpType);
				// The runtime type is passed so that a managed subclass is created as its own Java
				// class rather than as plain APNInfo.
				var __o = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
				// The wrapper takes over the new local reference and keeps its own reference from
				// here on.
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor with the seven arguments, now that the handle is set.
				_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			} finally {
				// Runs even if creation throws. Once the constructor call has returned, Java no
				// longer needs these local references.
				JNIEnv.DeleteLocalRef (native_APN);
				JNIEnv.DeleteLocalRef (native_userName);
				JNIEnv.DeleteLocalRef (native_userPass);
				JNIEnv.DeleteLocalRef (native_authType);
				JNIEnv.DeleteLocalRef (native_dialNum);
				JNIEnv.DeleteLocalRef (native_netType);
				JNIEnv.DeleteLocalRef (native_pdpType);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']/method[@name='getAPN' and count(parameter)=0]"
		public virtual unsafe string APN {
			// Binds this getter to Java getAPN and names GetGetAPNHandler as the connector used
			// for calls from Java back into managed code.
			[Register ("getAPN", "()Ljava/lang/String;", "GetGetAPNHandler")]
			get {
				// Method key used by _members: the Java name plus its JNI signature, with no
				// parameters and a String return.
				const string __id = "getAPN.()Ljava/lang/String;";
				// Dispatches virtually on the Java side; null means the method takes no arguments.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// Converts the returned Java string and releases its local reference in one step.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']/method[@name='getAuthType' and count(parameter)=0]"
		public virtual unsafe string AuthType {
			[Register ("getAuthType", "()Ljava/lang/String;", "GetGetAuthTypeHandler")]
			get {
				// Each read asks Java again; no value is cached on the managed side.
				const string __id = "getAuthType.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']/method[@name='getDialNum' and count(parameter)=0]"
		public virtual unsafe string DialNum {
			[Register ("getDialNum", "()Ljava/lang/String;", "GetGetDialNumHandler")]
			get {
				// The key must match the Register attribute above, or the runtime and Java
				// disagree about which method this getter uses.
				const string __id = "getDialNum.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']/method[@name='getNetType' and count(parameter)=0]"
		public virtual unsafe string NetType {
			[Register ("getNetType", "()Ljava/lang/String;", "GetGetNetTypeHandler")]
			get {
				// Same lookup as the other getters: the Java name plus the ()Ljava/lang/String;
				// signature.
				const string __id = "getNetType.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']/method[@name='getPdpType' and count(parameter)=0]"
		public virtual unsafe string PdpType {
			[Register ("getPdpType", "()Ljava/lang/String;", "GetGetPdpTypeHandler")]
			get {
				// Getter for the value passed to the constructor as pdpType, read back from Java
				// each time.
				const string __id = "getPdpType.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']/method[@name='getUserName' and count(parameter)=0]"
		public virtual unsafe string UserName {
			[Register ("getUserName", "()Ljava/lang/String;", "GetGetUserNameHandler")]
			get {
				// Returns the Java result converted to a managed string.
				const string __id = "getUserName.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='APNInfo']/method[@name='getUserPass' and count(parameter)=0]"
		public virtual unsafe string UserPass {
			[Register ("getUserPass", "()Ljava/lang/String;", "GetGetUserPassHandler")]
			get {
				// Getter for the value passed as userPass. It follows the same call and release
				// steps as the other six.
				const string __id = "getUserPass.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
	}
}
