/*
 * Wraps a Java object that already implements the Java controller interface, so managed code can
 * call its eight operations through JNI, and lets Java-side calls reach the same operations in
 * managed code. Construction first checks the handle against the interface's Java class, then
 * keeps a global reference to the object's runtime class. Each outgoing method uses that reference
 * to look up its Java method ID on first use and caches the ID per instance. Each outgoing method
 * returns void and takes a callback object as its last argument, so any result can only come back
 * through that callback. Incoming calls go through static n_ methods, reached by lazily created
 * delegates cached per class. Dispose frees the class reference before the base object is
 * released.
 */
using System;
using Android.Runtime;

namespace Com.Talnevio.Chipsim.Interface {
	/// <summary>
	/// DoNotGenerateAcw=true means no Java-side wrapper is produced for this type. It only wraps a
	/// Java object that already implements com.talnevio.chipsim.Interface.IChipSIMController, so the
	/// registered name must match that Java interface exactly.
	/// </summary>
	[Android.Runtime.Register ("com/talnevio/chipsim/Interface/IChipSIMController", DoNotGenerateAcw=true)]
	internal class IChipSIMControllerInvoker : Java.Lang.Object, global::Com.Talnevio.Chipsim.Interface.IChipSIMController {
		
		/// <summary>
		/// Shared peer-member table for every instance, keyed by the interface's JNI name; the
		/// string must match the Register attribute above, or type lookups resolve to a different
		/// Java type.
		/// </summary>
		static readonly Java.Interop.JniPeerMembers _members = new Android.Runtime.XAPeerMembers ("com/talnevio/chipsim/Interface/IChipSIMController", typeof (IChipSIMControllerInvoker));
		
		/// <summary>
		/// Static handle to the interface's Java class, available before any instance exists, which
		/// is why Validate uses it instead of the per-instance class_ref.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}
		
		/// <summary>
		/// Hands the shared table to the base class, so base-class member lookups run against the
		/// interface's JNI type and not a default Java.Lang.Object table.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}
		
		/// <summary>
		/// Returns the wrapped object's concrete runtime class instead of the interface class, so
		/// base-class lookups resolve against the class that actually implements the methods.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}
		
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}
		
		/// <summary>
		/// Global reference to the wrapped object's runtime class. It is set once in the
		/// constructor and zeroed in Dispose, and every GetMethodID call below resolves against it,
		/// so methods called after Dispose have no class to look up.
		/// </summary>
		IntPtr class_ref;
		/// <summary>
		/// Returns the managed object for a Java handle, either an existing peer or a new wrapper;
		/// transfer tells the runtime whether it now owns the handle or must leave it to the
		/// caller.
		/// </summary>
		public static new global::Com.Talnevio.Chipsim.Interface.IChipSIMController GetObject (IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (handle, transfer);
		}
		
		/// <summary>
		/// Runs as the argument to the base constructor, so the check happens before any peer state
		/// is set up. A handle whose object does not implement the interface throws
		/// InvalidCastException, naming the object's real Java class; a valid handle comes back
		/// unchanged so the call can sit inline in the constructor chain.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "com.talnevio.chipsim.Interface.IChipSIMController"));
			return handle;
		}
		
		/// <summary>
		/// Deletes the class reference only while it is non-zero and then zeroes it, so a second
		/// Dispose call does not delete the same global reference twice; the base call then
		/// releases the wrapped object's own handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}
		
		/// <summary>
		/// Validate runs first, so a wrong-typed handle throws before this body and class_ref stays
		/// zero, which Dispose tolerates.
		/// </summary>
		public IChipSIMControllerInvoker (IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass yields a local reference that is only valid in the current JNI frame,
			// so it is promoted to a global reference that can outlive this call, and the local
			// one is freed straight away.
			IntPtr local_ref = Android.Runtime.JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = Android.Runtime.JNIEnv.NewGlobalRef (local_ref);
			Android.Runtime.JNIEnv.DeleteLocalRef (local_ref);
		}
		
		/// <summary>
		/// Cache for the delegate that lets Java call DeleteProfile on a managed implementation; it
		/// is static, so one delegate serves every instance.
		/// </summary>
		static Delegate cb_deleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate on first request and returns the cached one afterwards. The cast
		/// type must have the same parameter list as n_DeleteProfile: five IntPtr values (env,
		/// this, three arguments) and no return value.
		/// </summary>
		static Delegate GetDeleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_Handler ()
		{
			if (cb_deleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ == null)
				cb_deleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_V) n_DeleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_);
			return cb_deleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
		}

		/// <summary>
		/// Entry point for a call coming from Java. It maps the raw this handle to its managed
		/// peer, copies the Java string into a managed string and wraps the two object handles.
		/// DoNotTransfer is used throughout because the Java caller still owns those references and
		/// will release them itself.
		/// </summary>
		static void n_DeleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Com.Talnevio.Chipsim.Interface.IChipSIMController __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Model.OperationInfo p1 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.ICommonCallback> (native_p2, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.DeleteProfile (p0, p1, p2);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Method ID cache for this instance; zero means the lookup against class_ref has not run
		/// yet.
		/// </summary>
		IntPtr id_deleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
		/// <summary>
		/// Looks up the Java method ID on first call using the exact JNI signature, which has to
		/// match the Java method's parameter types and void return, or GetMethodID cannot find it.
		/// The managed string becomes a new Java string local reference, while the two object
		/// arguments are passed through their existing handles.
		/// </summary>
		public unsafe void DeleteProfile (string p0, global::Com.Talnevio.Chipsim.Model.OperationInfo p1, global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2)
		{
			if (id_deleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ == IntPtr.Zero)
				id_deleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ = JNIEnv.GetMethodID (class_ref, "deleteProfile", "(Ljava/lang/String;Lcom/talnevio/chipsim/model/OperationInfo;Lcom/talnevio/chipsim/Interface/ICommonCallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			// Three slots on the stack, filled in the order of the Java signature: string,
			// operation info, callback.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			// Calls the void Java method on the wrapped object, then deletes the temporary string,
			// so repeated calls do not build up local references in the current frame.
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_deleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}
		
		/// <summary>
		/// Cached delegate for Java-side calls to DownloadProfile; it is shared by all instances.
		/// </summary>
		static Delegate cb_downloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Built once; its cast type takes six IntPtr values (env, this, three strings, callback),
		/// matching n_DownloadProfile.
		/// </summary>
		static Delegate GetDownloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_Handler ()
		{
			if (cb_downloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_ == null)
				cb_downloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLLL_V) n_DownloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_);
			return cb_downloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
		}

		/// <summary>
		/// Converts the three Java strings to managed strings and wraps the callback, all without
		/// taking ownership, then dispatches to the managed DownloadProfile.
		/// </summary>
		static void n_DownloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2, IntPtr native_p3)
		{
			global::Com.Talnevio.Chipsim.Interface.IChipSIMController __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p1 = Android.Runtime.JNIEnv.GetString (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p2 = Android.Runtime.JNIEnv.GetString (native_p2, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Interface.ICommonCallback p3 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.ICommonCallback> (native_p3, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.DownloadProfile (p0, p1, p2, p3);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Per-instance method ID cache for downloadProfile; zero until the first call.
		/// </summary>
		IntPtr id_downloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
		/// <summary>
		/// Each of the three strings gets its own Java local reference, and all three are deleted
		/// after the call; the callback is passed by handle and needs no cleanup.
		/// </summary>
		public unsafe void DownloadProfile (string p0, string p1, string p2, global::Com.Talnevio.Chipsim.Interface.ICommonCallback p3)
		{
			if (id_downloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_ == IntPtr.Zero)
				id_downloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_ = JNIEnv.GetMethodID (class_ref, "downloadProfile", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Lcom/talnevio/chipsim/Interface/ICommonCallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewString (p1);
			IntPtr native_p2 = JNIEnv.NewString (p2);
			// Four slots, ordered as in the signature: three strings, then the callback.
			JValue* __args = stackalloc JValue [4];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			__args [2] = new JValue (native_p2);
			__args [3] = new JValue (p3);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_downloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			JNIEnv.DeleteLocalRef (native_p1);
			JNIEnv.DeleteLocalRef (native_p2);
		}
		
		/// <summary>
		/// Cached delegate for Java-side calls to GetAllProfiles; it is shared by all instances.
		/// </summary>
		static Delegate cb_getAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Built on first request; like DeleteProfile's delegate it takes five IntPtr values, here
		/// ending with a profile-list callback.
		/// </summary>
		static Delegate GetGetAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_Handler ()
		{
			if (cb_getAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_ == null)
				cb_getAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_V) n_GetAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_);
			return cb_getAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_;
		}

		/// <summary>
		/// Maps this, the string, the operation info and the list callback to managed values
		/// without taking ownership, then calls GetAllProfiles.
		/// </summary>
		static void n_GetAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Com.Talnevio.Chipsim.Interface.IChipSIMController __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Model.OperationInfo p1 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Interface.IGetAllProfilesCallback p2 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IGetAllProfilesCallback> (native_p2, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.GetAllProfiles (p0, p1, p2);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Per-instance method ID cache for getAllProfiles.
		/// </summary>
		IntPtr id_getAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_;
		/// <summary>
		/// Same steps as DeleteProfile, except that the third argument is a callback for the
		/// profile list rather than the common callback type, and the Java signature must name that
		/// type.
		/// </summary>
		public unsafe void GetAllProfiles (string p0, global::Com.Talnevio.Chipsim.Model.OperationInfo p1, global::Com.Talnevio.Chipsim.Interface.IGetAllProfilesCallback p2)
		{
			if (id_getAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_ == IntPtr.Zero)
				id_getAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_ = JNIEnv.GetMethodID (class_ref, "getAllProfiles", "(Ljava/lang/String;Lcom/talnevio/chipsim/model/OperationInfo;Lcom/talnevio/chipsim/Interface/IGetAllProfilesCallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_getAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}
		
		/// <summary>
		/// Cached delegate for Java-side calls to GetCurrentProfile.
		/// </summary>
		static Delegate cb_getCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_;
#pragma warning disable 0169
		/// <summary>
		/// The cast type takes four IntPtr values (env, this, string, callback), since this
		/// operation has two arguments.
		/// </summary>
		static Delegate GetGetCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_Handler ()
		{
			if (cb_getCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_ == null)
				cb_getCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_GetCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_);
			return cb_getCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_;
		}

		/// <summary>
		/// Maps the string and the profile callback without taking ownership, then dispatches to
		/// GetCurrentProfile.
		/// </summary>
		static void n_GetCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Talnevio.Chipsim.Interface.IChipSIMController __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Interface.IGetProfileCallback p1 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IGetProfileCallback> (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.GetCurrentProfile (p0, p1);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Per-instance method ID cache for getCurrentProfile.
		/// </summary>
		IntPtr id_getCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_;
		/// <summary>
		/// Two arguments, so only one Java string is created and freed; the profile callback is
		/// passed through its handle.
		/// </summary>
		public unsafe void GetCurrentProfile (string p0, global::Com.Talnevio.Chipsim.Interface.IGetProfileCallback p1)
		{
			if (id_getCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_ == IntPtr.Zero)
				id_getCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_ = JNIEnv.GetMethodID (class_ref, "getCurrentProfile", "(Ljava/lang/String;Lcom/talnevio/chipsim/Interface/IGetProfileCallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_getCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}
		
		/// <summary>
		/// Cached delegate for Java-side calls to GetFunction.
		/// </summary>
		static Delegate cb_getFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Built once; its cast type takes four IntPtr values, the same shape as
		/// GetCurrentProfile's.
		/// </summary>
		static Delegate GetGetFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_Handler ()
		{
			if (cb_getFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_ == null)
				cb_getFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_GetFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_);
			return cb_getFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_;
		}

		/// <summary>
		/// Maps the string and the function callback without taking ownership, then calls
		/// GetFunction.
		/// </summary>
		static void n_GetFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Talnevio.Chipsim.Interface.IChipSIMController __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Interface.IGetFunctionCallback p1 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IGetFunctionCallback> (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.GetFunction (p0, p1);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Per-instance method ID cache for getFunction.
		/// </summary>
		IntPtr id_getFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_;
		/// <summary>
		/// Same two-argument steps as GetCurrentProfile, but the Java signature names the function
		/// callback type.
		/// </summary>
		public unsafe void GetFunction (string p0, global::Com.Talnevio.Chipsim.Interface.IGetFunctionCallback p1)
		{
			if (id_getFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_ == IntPtr.Zero)
				id_getFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_ = JNIEnv.GetMethodID (class_ref, "getFunction", "(Ljava/lang/String;Lcom/talnevio/chipsim/Interface/IGetFunctionCallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_getFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}
		
		/// <summary>
		/// Cached delegate for Java-side calls to GetIccid, the only operation here with no string
		/// argument.
		/// </summary>
		static Delegate cb_getIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Its cast type takes just three IntPtr values: env, this and the callback.
		/// </summary>
		static Delegate GetGetIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_Handler ()
		{
			if (cb_getIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_ == null)
				cb_getIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_GetIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_);
			return cb_getIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_;
		}

		/// <summary>
		/// Only the callback needs wrapping before dispatch to GetIccid.
		/// </summary>
		static void n_GetIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Talnevio.Chipsim.Interface.IChipSIMController __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Interface.IGetIccidCallback p0 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IGetIccidCallback> (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.GetIccid (p0);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Per-instance method ID cache for getIccid.
		/// </summary>
		IntPtr id_getIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_;
		/// <summary>
		/// No string is created, so there is no local reference to delete after the call; the
		/// single slot holds only the callback.
		/// </summary>
		public unsafe void GetIccid (global::Com.Talnevio.Chipsim.Interface.IGetIccidCallback p0)
		{
			if (id_getIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_ == IntPtr.Zero)
				id_getIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_ = JNIEnv.GetMethodID (class_ref, "getIccid", "(Lcom/talnevio/chipsim/Interface/IGetIccidCallback;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_getIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_, __args);
		}
		
		/// <summary>
		/// Cached delegate for Java-side calls to SetFunction.
		/// </summary>
		static Delegate cb_setFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Built once; five IntPtr values, with a function-info object in the middle position.
		/// </summary>
		static Delegate GetSetFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_Handler ()
		{
			if (cb_setFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ == null)
				cb_setFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_V) n_SetFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_);
			return cb_setFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
		}

		/// <summary>
		/// Wraps the function-info handle as a managed FunctionInfo, not as operation info, then
		/// calls SetFunction.
		/// </summary>
		static void n_SetFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Com.Talnevio.Chipsim.Interface.IChipSIMController __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Model.FunctionInfo p1 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.FunctionInfo> (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.ICommonCallback> (native_p2, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.SetFunction (p0, p1, p2);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Per-instance method ID cache for setFunction.
		/// </summary>
		IntPtr id_setFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
		/// <summary>
		/// Same steps as DeleteProfile, except that the middle argument is function info and the
		/// signature has to name that model type.
		/// </summary>
		public unsafe void SetFunction (string p0, global::Com.Talnevio.Chipsim.Model.FunctionInfo p1, global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2)
		{
			if (id_setFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ == IntPtr.Zero)
				id_setFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ = JNIEnv.GetMethodID (class_ref, "setFunction", "(Ljava/lang/String;Lcom/talnevio/chipsim/model/FunctionInfo;Lcom/talnevio/chipsim/Interface/ICommonCallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_setFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}
		
		/// <summary>
		/// Cached delegate for Java-side calls to SwitchToProfile.
		/// </summary>
		static Delegate cb_switchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
#pragma warning disable 0169
		/// <summary>
		/// Built once; five IntPtr values, the same shape as DeleteProfile's.
		/// </summary>
		static Delegate GetSwitchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_Handler ()
		{
			if (cb_switchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ == null)
				cb_switchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_V) n_SwitchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_);
			return cb_switchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
		}

		/// <summary>
		/// Maps the string, operation info and common callback without taking ownership, then calls
		/// SwitchToProfile.
		/// </summary>
		static void n_SwitchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Com.Talnevio.Chipsim.Interface.IChipSIMController __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.IChipSIMController> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = Android.Runtime.JNIEnv.GetString (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Model.OperationInfo p1 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2 = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Interface.ICommonCallback> (native_p2, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.SwitchToProfile (p0, p1, p2);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Per-instance method ID cache for switchToProfile.
		/// </summary>
		IntPtr id_switchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_;
		/// <summary>
		/// Same argument layout and cleanup as DeleteProfile; only the Java method name differs.
		/// </summary>
		public unsafe void SwitchToProfile (string p0, global::Com.Talnevio.Chipsim.Model.OperationInfo p1, global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2)
		{
			if (id_switchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ == IntPtr.Zero)
				id_switchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_ = JNIEnv.GetMethodID (class_ref, "switchToProfile", "(Ljava/lang/String;Lcom/talnevio/chipsim/model/OperationInfo;Lcom/talnevio/chipsim/Interface/ICommonCallback;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_switchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}
		
	}
}
