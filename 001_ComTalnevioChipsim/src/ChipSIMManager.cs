/*
 * Exposes a Java-side manager object to .NET through JNI, and works in two directions. Managed
 * calls are forwarded into the Java method named in each member's Register attribute. Java calls
 * that land on a managed subclass have their JNI handles unwrapped and are passed to the managed
 * override. Outgoing calls find methods by name and signature through the shared _members table,
 * put arguments in a stack array and wrap the returned reference, while incoming calls reach
 * static n_ methods through delegates built on first use. ChipSIMManagerInvoker supplies the one
 * abstract member, so a plain Java instance can still be wrapped.
 */
#nullable restore
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/ChipSIMManager", DoNotGenerateAcw=true)]
	public abstract class ChipSIMManager : global::Java.Lang.Object {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/field[@name='RESULT_CHIPSIM_NOT_FOUND']"
		[global::Android.Runtime.Register ("RESULT_CHIPSIM_NOT_FOUND")]
		public const int ResultChipsimNotFound = (int) -2;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/field[@name='RESULT_DEVICE_NOT_OPEN']"
		[global::Android.Runtime.Register ("RESULT_DEVICE_NOT_OPEN")]
		public const int ResultDeviceNotOpen = (int) -3;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/field[@name='RESULT_OK']"
		[global::Android.Runtime.Register ("RESULT_OK")]
		public const int ResultOk = (int) 0;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/field[@name='RESULT_UNKNOWN_ERROR']"
		[global::Android.Runtime.Register ("RESULT_UNKNOWN_ERROR")]
		public const int ResultUnknownError = (int) -1;

		/// <summary>
		/// Managed peer for the Java class com/talnevio/chipsim/ChipSIMManager. The int-returning
		/// calls give back ResultOk (0) or one of the negative Result codes. All member lookups
		/// below go through this object by JNI name and signature, so the class path string must
		/// match the Java class exactly.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/ChipSIMManager", typeof (ChipSIMManager));

		/// <summary>
		/// Raw JNI class handle of the Java class, read from the same member table; the handle is
		/// owned by the peer type, so callers read it and never free it.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Hands the runtime this class's member table, so lookups made for this type bind to the
		/// Java class named in _members.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Java class handle paired with ThresholdType below; both come from _members, so they
		/// describe the same class.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed type bound to _members, here ChipSIMManager itself; the invoker overrides this
		/// with its own type.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The only constructor, so every subclass must chain to it; it wraps an existing Java
		/// reference, and transfer says whether the wrapper takes ownership of javaReference or
		/// leaves it with the caller.
		/// </summary>
		protected ChipSIMManager (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Cached delegate for the getController callback; it stays null until
		/// GetGetControllerHandler first runs and is then reused.
		/// </summary>
		static Delegate? cb_getController;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on Controller, so the runtime finds it by name when
		/// binding the Java method to managed code; the cast to _JniMarshal_PP_L fixes the shape as
		/// (env, this) returning an object handle.
		/// </summary>
		static Delegate GetGetControllerHandler ()
		{
			if (cb_getController == null)
				cb_getController = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetController);
			return cb_getController;
		}

		/// <summary>
		/// Runs when Java calls getController on an object backed by managed code. It looks up the
		/// managed peer for native__this without taking ownership of that reference, then returns a
		/// new local reference to whatever Controller yields.
		/// </summary>
		static nint n_GetController (nint jnienv, nint native__this)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Controller);
		}
#pragma warning restore 0169
		static Delegate? cb_getCurrentProfile;
#pragma warning disable 0169
		static Delegate GetGetCurrentProfileHandler ()
		{
			if (cb_getCurrentProfile == null)
				cb_getCurrentProfile = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetCurrentProfile);
			return cb_getCurrentProfile;
		}

		static nint n_GetCurrentProfile (nint jnienv, nint native__this)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Same pattern as n_GetController, but it dispatches to the virtual CurrentProfile
			// getter, so Java sees a managed override when one exists.
			return JNIEnv.ToLocalJniHandle (__this.CurrentProfile);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='getController' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getController", "()Lcom/talnevio/chipsim/Interface/IChipSIMController;", "GetGetControllerHandler")]
		protected abstract global::Com.Talnevio.Chipsim.Interface.IChipSIMController? Controller { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='getCurrentProfile' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getCurrentProfile", "()Lcom/talnevio/chipsim/model/ProfileInfo;", "GetGetCurrentProfileHandler")]
		public virtual unsafe global::Com.Talnevio.Chipsim.Model.ProfileInfo? CurrentProfile {
			get {
				const string __id = "getCurrentProfile.()Lcom/talnevio/chipsim/model/ProfileInfo;";
				// Calls getCurrentProfile on the Java object; the method takes no arguments, so
				// null stands in for the argument array.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// TransferLocalRef hands the returned local reference to the wrapper, which then
				// releases it; a Java null comes back as a null ProfileInfo.
				return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.ProfileInfo> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Cached delegate for getFunction, built once by GetGetFunctionHandler.
		/// </summary>
		static Delegate? cb_getFunction;
#pragma warning disable 0169
		static Delegate GetGetFunctionHandler ()
		{
			if (cb_getFunction == null)
				cb_getFunction = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetFunction);
			return cb_getFunction;
		}

		/// <summary>
		/// Incoming getFunction call: resolves the managed peer and returns a new local reference
		/// to the Function value, which the Java caller then owns.
		/// </summary>
		static nint n_GetFunction (nint jnienv, nint native__this)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.Function);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='getFunction' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getFunction", "()Lcom/talnevio/chipsim/model/FunctionInfo;", "GetGetFunctionHandler")]
		public virtual unsafe global::Com.Talnevio.Chipsim.Model.FunctionInfo? Function {
			get {
				const string __id = "getFunction.()Lcom/talnevio/chipsim/model/FunctionInfo;";
				// The name-and-signature key in __id must match the Java method exactly, or the
				// lookup in _members fails.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.FunctionInfo> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Cached delegate for getIccid, built once by GetGetIccidHandler.
		/// </summary>
		static Delegate? cb_getIccid;
#pragma warning disable 0169
		static Delegate GetGetIccidHandler ()
		{
			if (cb_getIccid == null)
				cb_getIccid = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetIccid);
			return cb_getIccid;
		}

		/// <summary>
		/// Incoming getIccid call; a managed string has no Java peer, so JNIEnv.NewString builds a
		/// new java.lang.String local reference from Iccid, unlike the object getters.
		/// </summary>
		static nint n_GetIccid (nint jnienv, nint native__this)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.Iccid);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='getIccid' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getIccid", "()Ljava/lang/String;", "GetGetIccidHandler")]
		public virtual unsafe string? Iccid {
			get {
				const string __id = "getIccid.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// JNIEnv.GetString copies the Java string into a managed string and, because of
				// TransferLocalRef, releases the returned local reference.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Cached delegate for deleteProfile, handed out by the handler named in DeleteProfile's
		/// Register attribute.
		/// </summary>
		static Delegate? cb_deleteProfile_Lcom_talnevio_chipsim_model_OperationInfo_;
#pragma warning disable 0169
		static Delegate GetDeleteProfile_Lcom_talnevio_chipsim_model_OperationInfo_Handler ()
		{
			if (cb_deleteProfile_Lcom_talnevio_chipsim_model_OperationInfo_ == null)
				cb_deleteProfile_Lcom_talnevio_chipsim_model_OperationInfo_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_DeleteProfile_Lcom_talnevio_chipsim_model_OperationInfo_);
			return cb_deleteProfile_Lcom_talnevio_chipsim_model_OperationInfo_;
		}

		/// <summary>
		/// Incoming deleteProfile call: both this and the OperationInfo argument are wrapped with
		/// DoNotTransfer because those references belong to the Java caller's frame, and the int
		/// from the managed DeleteProfile is returned unchanged.
		/// </summary>
		static int n_DeleteProfile_Lcom_talnevio_chipsim_model_OperationInfo_ (nint jnienv, nint native__this, nint native_operation)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var operation = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (native_operation, JniHandleOwnership.DoNotTransfer)!;
			int __ret = __this.DeleteProfile (operation);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='deleteProfile' and count(parameter)=1 and parameter[1][@type='com.talnevio.chipsim.model.OperationInfo']]"
		[global::Android.Runtime.Register ("deleteProfile", "(Lcom/talnevio/chipsim/model/OperationInfo;)I", "GetDeleteProfile_Lcom_talnevio_chipsim_model_OperationInfo_Handler")]
		public virtual unsafe int DeleteProfile (global::Com.Talnevio.Chipsim.Model.OperationInfo operation)
		{
			const string __id = "deleteProfile.(Lcom/talnevio/chipsim/model/OperationInfo;)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Passes the operation's handle as the single JNI argument, with a null operation
				// sent as a Java null; the Java method's int result is returned as is.
				__args [0] = new JniArgumentValue ((operation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) operation).Handle);
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
			} finally {
				// Keeps operation reachable until the Java call returns, so a collection cannot
				// release its handle while Java is still using it.
				GC.KeepAlive (operation);
			}
		}
		/// <summary>
		/// Cached delegate for downloadProfile; its marshal shape _JniMarshal_PPLL_I takes two
		/// object handles and returns an int.
		/// </summary>
		static Delegate? cb_downloadProfile_Ljava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetDownloadProfile_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_downloadProfile_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_downloadProfile_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_I) n_DownloadProfile_Ljava_lang_String_Ljava_lang_String_);
			return cb_downloadProfile_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Incoming downloadProfile call: copies both Java strings into managed strings, calls the
		/// managed DownloadProfile and returns its int.
		/// </summary>
		static int n_DownloadProfile_Ljava_lang_String_Ljava_lang_String_ (nint jnienv, nint native__this, nint native_imei, nint native_mcc)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var imei = JNIEnv.GetString (native_imei, JniHandleOwnership.DoNotTransfer)!;
			var mcc = JNIEnv.GetString (native_mcc, JniHandleOwnership.DoNotTransfer)!;
			int __ret = __this.DownloadProfile (imei, mcc);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='downloadProfile' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("downloadProfile", "(Ljava/lang/String;Ljava/lang/String;)I", "GetDownloadProfile_Ljava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe int DownloadProfile (string imei, string mcc)
		{
			const string __id = "downloadProfile.(Ljava/lang/String;Ljava/lang/String;)I";
			// Both strings get new Java local references before the try block, so the finally
			// block deletes each one whether the Java call returns or throws. For example, imei
			// and mcc become two handles, passed in that same order as __args[0] and __args[1].
			IntPtr native_imei = JNIEnv.NewString (imei);
			IntPtr native_mcc = JNIEnv.NewString (mcc);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_imei);
				__args [1] = new JniArgumentValue (native_mcc);
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
			} finally {
				// The Java strings are not needed once the call returns, so their local references
				// are dropped here rather than left to pile up in the current JNI frame.
				JNIEnv.DeleteLocalRef (native_imei);
				JNIEnv.DeleteLocalRef (native_mcc);
			}
		}
		/// <summary>
		/// Cached delegate for getAllProfiles.
		/// </summary>
		static Delegate? cb_getAllProfiles_Lcom_talnevio_chipsim_model_OperationInfo_;
#pragma warning disable 0169
		static Delegate GetGetAllProfiles_Lcom_talnevio_chipsim_model_OperationInfo_Handler ()
		{
			if (cb_getAllProfiles_Lcom_talnevio_chipsim_model_OperationInfo_ == null)
				cb_getAllProfiles_Lcom_talnevio_chipsim_model_OperationInfo_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_GetAllProfiles_Lcom_talnevio_chipsim_model_OperationInfo_);
			return cb_getAllProfiles_Lcom_talnevio_chipsim_model_OperationInfo_;
		}

		/// <summary>
		/// Incoming getAllProfiles call: wraps the filter without taking ownership, calls the
		/// managed GetAllProfiles and converts the resulting IList into a java.util.List local
		/// reference for the Java caller.
		/// </summary>
		static nint n_GetAllProfiles_Lcom_talnevio_chipsim_model_OperationInfo_ (nint jnienv, nint native__this, nint native_filter)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var filter = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (native_filter, JniHandleOwnership.DoNotTransfer)!;
			var __ret = __this.GetAllProfiles (filter);
			return global::Android.Runtime.JavaList<global::Com.Talnevio.Chipsim.Model.ProfileInfo>.ToLocalJniHandle (__ret);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='getAllProfiles' and count(parameter)=1 and parameter[1][@type='com.talnevio.chipsim.model.OperationInfo']]"
		[global::Android.Runtime.Register ("getAllProfiles", "(Lcom/talnevio/chipsim/model/OperationInfo;)Ljava/util/List;", "GetGetAllProfiles_Lcom_talnevio_chipsim_model_OperationInfo_Handler")]
		public virtual unsafe global::System.Collections.Generic.IList<global::Com.Talnevio.Chipsim.Model.ProfileInfo?>? GetAllProfiles (global::Com.Talnevio.Chipsim.Model.OperationInfo filter)
		{
			const string __id = "getAllProfiles.(Lcom/talnevio/chipsim/model/OperationInfo;)Ljava/util/List;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Same argument rule as DeleteProfile: a null filter is sent as a Java null.
				__args [0] = new JniArgumentValue ((filter == null) ? IntPtr.Zero : ((global::Java.Lang.Object) filter).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// Wraps the returned java.util.List as an IList of ProfileInfo and takes over its
				// local reference.
				return global::Android.Runtime.JavaList<global::Com.Talnevio.Chipsim.Model.ProfileInfo?>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				// Holds filter alive across the Java call, as DeleteProfile does for operation.
				GC.KeepAlive (filter);
			}
		}
		/// <summary>
		/// Cached delegate for setFunction.
		/// </summary>
		static Delegate? cb_setFunction_Lcom_talnevio_chipsim_model_FunctionInfo_;
#pragma warning disable 0169
		static Delegate GetSetFunction_Lcom_talnevio_chipsim_model_FunctionInfo_Handler ()
		{
			if (cb_setFunction_Lcom_talnevio_chipsim_model_FunctionInfo_ == null)
				cb_setFunction_Lcom_talnevio_chipsim_model_FunctionInfo_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_SetFunction_Lcom_talnevio_chipsim_model_FunctionInfo_);
			return cb_setFunction_Lcom_talnevio_chipsim_model_FunctionInfo_;
		}

		/// <summary>
		/// Incoming setFunction call: wraps the FunctionInfo argument without taking ownership and
		/// returns the managed SetFunction result unchanged.
		/// </summary>
		static int n_SetFunction_Lcom_talnevio_chipsim_model_FunctionInfo_ (nint jnienv, nint native__this, nint native_function)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var function = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.FunctionInfo> (native_function, JniHandleOwnership.DoNotTransfer)!;
			int __ret = __this.SetFunction (function);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='setFunction' and count(parameter)=1 and parameter[1][@type='com.talnevio.chipsim.model.FunctionInfo']]"
		[global::Android.Runtime.Register ("setFunction", "(Lcom/talnevio/chipsim/model/FunctionInfo;)I", "GetSetFunction_Lcom_talnevio_chipsim_model_FunctionInfo_Handler")]
		public virtual unsafe int SetFunction (global::Com.Talnevio.Chipsim.Model.FunctionInfo function)
		{
			const string __id = "setFunction.(Lcom/talnevio/chipsim/model/FunctionInfo;)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Sends function's handle, or a Java null, as the only argument to setFunction.
				__args [0] = new JniArgumentValue ((function == null) ? IntPtr.Zero : ((global::Java.Lang.Object) function).Handle);
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
			} finally {
				GC.KeepAlive (function);
			}
		}
		/// <summary>
		/// Cached delegate for switchToProfile.
		/// </summary>
		static Delegate? cb_switchToProfile_Lcom_talnevio_chipsim_model_OperationInfo_;
#pragma warning disable 0169
		static Delegate GetSwitchToProfile_Lcom_talnevio_chipsim_model_OperationInfo_Handler ()
		{
			if (cb_switchToProfile_Lcom_talnevio_chipsim_model_OperationInfo_ == null)
				cb_switchToProfile_Lcom_talnevio_chipsim_model_OperationInfo_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_SwitchToProfile_Lcom_talnevio_chipsim_model_OperationInfo_);
			return cb_switchToProfile_Lcom_talnevio_chipsim_model_OperationInfo_;
		}

		/// <summary>
		/// Incoming switchToProfile call with the same shape as deleteProfile: this and operation
		/// are wrapped with DoNotTransfer, and the managed result is returned.
		/// </summary>
		static int n_SwitchToProfile_Lcom_talnevio_chipsim_model_OperationInfo_ (nint jnienv, nint native__this, nint native_operation)
		{
			global::Com.Talnevio.Chipsim.ChipSIMManager __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.ChipSIMManager> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var operation = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (native_operation, JniHandleOwnership.DoNotTransfer)!;
			int __ret = __this.SwitchToProfile (operation);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='switchToProfile' and count(parameter)=1 and parameter[1][@type='com.talnevio.chipsim.model.OperationInfo']]"
		[global::Android.Runtime.Register ("switchToProfile", "(Lcom/talnevio/chipsim/model/OperationInfo;)I", "GetSwitchToProfile_Lcom_talnevio_chipsim_model_OperationInfo_Handler")]
		public virtual unsafe int SwitchToProfile (global::Com.Talnevio.Chipsim.Model.OperationInfo operation)
		{
			const string __id = "switchToProfile.(Lcom/talnevio/chipsim/model/OperationInfo;)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// Forwards the operation handle to the Java switchToProfile method; the
				// GC.KeepAlive call in the finally block keeps operation alive until the call
				// finishes.
				__args [0] = new JniArgumentValue ((operation == null) ? IntPtr.Zero : ((global::Java.Lang.Object) operation).Handle);
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
			} finally {
				GC.KeepAlive (operation);
			}
		}
	}

	/// <summary>
	/// Concrete subclass registered under the same Java class, used when a Java ChipSIMManager
	/// instance must be wrapped even though the managed type is abstract. It supplies Controller
	/// and its own member table and inherits the rest.
	/// </summary>
	[global::Android.Runtime.Register ("com/talnevio/chipsim/ChipSIMManager", DoNotGenerateAcw=true)]
	internal class ChipSIMManagerInvoker : ChipSIMManager {

		/// <summary>
		/// Wraps an existing Java reference, passing the ownership choice straight to the base
		/// constructor.
		/// </summary>
		public ChipSIMManagerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		/// <summary>
		/// Separate member table keyed to the same Java class but with the invoker as its managed
		/// type, so lookups made through the invoker resolve against ChipSIMManagerInvoker.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/ChipSIMManager", typeof (ChipSIMManagerInvoker));

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim']/class[@name='ChipSIMManager']/method[@name='getController' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getController", "()Lcom/talnevio/chipsim/Interface/IChipSIMController;", "GetGetControllerHandler")]
		protected override unsafe global::Com.Talnevio.Chipsim.Interface.IChipSIMController? Controller {
			get {
				const string __id = "getController.()Lcom/talnevio/chipsim/Interface/IChipSIMController;";
				// Controller has no managed body in the base class, so this calls getController on
				// the Java object through an abstract-method invoke that reaches the Java object's
				// own implementation.
				var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
				// Takes over the returned local reference and wraps it as IChipSIMController; a
				// Java null yields null.
				return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
	}
}
