/*
 * Exposes a Java model class and its nested Java enum to C# as managed peers. Each managed call to
 * Data, GetType or a setter goes through the shared JniPeerMembers table to the Java method with
 * the matching JNI signature. Strings and objects are turned into JNI references on the way, and
 * temporary ones are released afterwards. Calls from Java come back through the n_ methods: the
 * runtime gets a delegate from the handler named in each Register attribute, and that delegate
 * finds the managed peer and calls its virtual member, so C# overrides run. Every member relies on
 * the handle the constructor sets.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Model {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/model/OperationInfo", DoNotGenerateAcw=true)]
	public class OperationInfo : global::Java.Lang.Object {
		/// <summary>
		/// Resolves and caches the Java class and method IDs for this peer type. Every call below
		/// looks up its method or field by the signature string it passes here.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/model/OperationInfo", typeof (OperationInfo));

		/// <summary>
		/// Raw handle of the Java class, taken from the same cached peer type that backs the
		/// instance calls.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Gives the runtime this class's own member table, so calls made through the base class
		/// resolve against this Java class.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Returns the same Java class handle as class_ref.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Pairs with ThresholdClass and returns the managed type registered in _members.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java reference instead of creating a Java object; transfer tells the
		/// base class whether it now owns that reference.
		/// </summary>
		protected OperationInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo']/constructor[@name='OperationInfo' and count(parameter)=1 and parameter[1][@type='com.talnevio.chipsim.model.OperationInfo.Type']]"
		[Register (".ctor", "(Lcom/talnevio/chipsim/model/OperationInfo$Type;)V", "")]
		public unsafe OperationInfo (global::Com.Talnevio.Chipsim.Model.OperationInfo.Type type) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle here means a Java object is already bound to this peer, so a
			// second Java instance is not created.
			if (Handle != IntPtr.Zero)
				return;

			// The finally block runs even if creation throws, so type stays reachable until the
			// Java constructor has read its handle.
			try {
				// One slot for the single constructor argument; a null type is passed to Java as a
				// null reference.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((type == null) ? IntPtr.Zero : ((global::Java.Lang.Object) type).Handle);
				// base.GetType() is needed here: inside this class a plain GetType() means the
				// Java getter below, which returns the enum and not the runtime System.Type that
				// StartCreateInstance expects.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Lcom/talnevio/chipsim/model/OperationInfo$Type;)V", base.GetType (), __args);
				// The peer takes ownership of the new local reference before FinishCreateInstance
				// runs the Java constructor with the same arguments.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Lcom/talnevio/chipsim/model/OperationInfo$Type;)V", this, __args);
			} finally {
				global::System.GC.KeepAlive (type);
			}
		}

		/// <summary>
		/// Cached delegate for getData callbacks from Java. It is built on first request and then
		/// reused.
		/// </summary>
		static Delegate cb_getData;
#pragma warning disable 0169
		/// <summary>
		/// The Register attribute on Data names this method. The runtime calls it to get the native
		/// callback for getData.
		/// </summary>
		static Delegate GetGetDataHandler ()
		{
			if (cb_getData == null)
				cb_getData = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetData);
			return cb_getData;
		}

		/// <summary>
		/// Borrows the Java this reference without taking ownership, reads Data through the virtual
		/// property so an override is used, and returns a new local Java string to the caller.
		/// </summary>
		static IntPtr n_GetData (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talnevio.Chipsim.Model.OperationInfo __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.NewString (__this.Data);
		}
#pragma warning restore 0169

		/// <summary>
		/// The getter calls Java getData through virtual dispatch. GetString takes ownership of the
		/// returned local reference, releases it, and yields null when Java returns null.
		/// </summary>
		public virtual unsafe string? Data {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo']/method[@name='getData' and count(parameter)=0]"
			[Register ("getData", "()Ljava/lang/String;", "GetGetDataHandler")]
			get {
				const string __id = "getData.()Ljava/lang/String;";
				
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached delegate for getType callbacks, built on first request.
		/// </summary>
		static Delegate cb_getType;
#pragma warning disable 0169
		/// <summary>
		/// Named by the Register attribute on GetType. It supplies the native callback for getType.
		/// </summary>
		static Delegate GetGetTypeHandler ()
		{
			if (cb_getType == null)
				cb_getType = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetType);
			return cb_getType;
		}

		/// <summary>
		/// The unqualified GetType() here binds to the Java-backed overload below, not to
		/// System.Object.GetType. Its enum peer is handed back to Java as a local reference.
		/// </summary>
		static IntPtr n_GetType (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talnevio.Chipsim.Model.OperationInfo __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.GetType ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo']/method[@name='getType' and count(parameter)=0]"
		[Register ("getType", "()Lcom/talnevio/chipsim/model/OperationInfo$Type;", "GetGetTypeHandler")]
		public virtual unsafe global::Com.Talnevio.Chipsim.Model.OperationInfo.Type GetType ()
		{
			// This method hides System.Object.GetType for callers that hold an OperationInfo. Code
			// that needs the CLR type must call it through object or base.
			const string __id = "getType.()Lcom/talnevio/chipsim/model/OperationInfo$Type;";
			
			// Calls the Java getter. The local reference it returns is passed to GetObject, which
			// wraps it as an existing or new Type peer.
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo.Type> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
		}

		/// <summary>
		/// Cached delegate for setIMSI callbacks, built on first request.
		/// </summary>
		static Delegate cb_setIMSI_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Named by the Register attribute on SetIMSI. It supplies the native callback for setIMSI.
		/// </summary>
		static Delegate GetSetIMSI_Ljava_lang_String_Handler ()
		{
			if (cb_setIMSI_Ljava_lang_String_ == null)
				cb_setIMSI_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetIMSI_Ljava_lang_String_);
			return cb_setIMSI_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the borrowed Java string to a managed string without freeing it, because Java
		/// owns that argument. The string is then passed to the virtual SetIMSI.
		/// </summary>
		static void n_SetIMSI_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_IMSI)
		{
			global::Com.Talnevio.Chipsim.Model.OperationInfo __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? IMSI = JNIEnv.GetString (native_IMSI, JniHandleOwnership.DoNotTransfer)!;
			__this.SetIMSI (IMSI);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo']/method[@name='setIMSI' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setIMSI", "(Ljava/lang/String;)V", "GetSetIMSI_Ljava_lang_String_Handler")]
		public virtual unsafe void SetIMSI (string? IMSI)
		{
			const string __id = "setIMSI.(Ljava/lang/String;)V";
			// A local JNI string is created for the call and must be freed by this method.
			IntPtr native_IMSI = JNIEnv.NewString (IMSI);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_IMSI);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Runs even when the Java call throws, so repeated calls do not leave local
				// references behind.
				JNIEnv.DeleteLocalRef (native_IMSI);
			}
		}

		/// <summary>
		/// Cached delegate for setIndex callbacks, built on first request.
		/// </summary>
		static Delegate cb_setIndex_I;
#pragma warning disable 0169
		/// <summary>
		/// Named by the Register attribute on SetIndex. It supplies the native callback for
		/// setIndex.
		/// </summary>
		static Delegate GetSetIndex_IHandler ()
		{
			if (cb_setIndex_I == null)
				cb_setIndex_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_SetIndex_I);
			return cb_setIndex_I;
		}

		/// <summary>
		/// The int arrives by value, so only the this reference has to be resolved before calling
		/// the virtual SetIndex.
		/// </summary>
		static void n_SetIndex_I (IntPtr jnienv, IntPtr native__this, int index)
		{
			global::Com.Talnevio.Chipsim.Model.OperationInfo __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.SetIndex (index);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo']/method[@name='setIndex' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setIndex", "(I)V", "GetSetIndex_IHandler")]
		public virtual unsafe void SetIndex (int index)
		{
			const string __id = "setIndex.(I)V";
			
			// A primitive argument creates no JNI reference, so unlike the string setters this one
			// needs no try/finally cleanup.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (index);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		/// <summary>
		/// Cached delegate for setMcc callbacks, built on first request.
		/// </summary>
		static Delegate cb_setMcc_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Named by the Register attribute on SetMcc. It supplies the native callback for setMcc.
		/// </summary>
		static Delegate GetSetMcc_Ljava_lang_String_Handler ()
		{
			if (cb_setMcc_Ljava_lang_String_ == null)
				cb_setMcc_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetMcc_Ljava_lang_String_);
			return cb_setMcc_Ljava_lang_String_;
		}

		/// <summary>
		/// Same pattern as the IMSI callback: the Java string is borrowed, copied to a managed
		/// string and passed to the virtual SetMcc.
		/// </summary>
		static void n_SetMcc_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_mcc)
		{
			global::Com.Talnevio.Chipsim.Model.OperationInfo __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? mcc = JNIEnv.GetString (native_mcc, JniHandleOwnership.DoNotTransfer)!;
			__this.SetMcc (mcc);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo']/method[@name='setMcc' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setMcc", "(Ljava/lang/String;)V", "GetSetMcc_Ljava_lang_String_Handler")]
		public virtual unsafe void SetMcc (string? mcc)
		{
			const string __id = "setMcc.(Ljava/lang/String;)V";
			// This method owns the local string reference, and the finally block releases it.
			IntPtr native_mcc = JNIEnv.NewString (mcc);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_mcc);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_mcc);
			}
		}

		/// <summary>
		/// Cached delegate for setTime callbacks, built on first request.
		/// </summary>
		static Delegate cb_setTime_J;
#pragma warning disable 0169
		/// <summary>
		/// Named by the Register attribute on SetTime. It supplies the native callback for setTime.
		/// </summary>
		static Delegate GetSetTime_JHandler ()
		{
			if (cb_setTime_J == null)
				cb_setTime_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_V) n_SetTime_J);
			return cb_setTime_J;
		}

		/// <summary>
		/// The Java long arrives as a 64-bit C# long, so the value is passed on unchanged.
		/// </summary>
		static void n_SetTime_J (IntPtr jnienv, IntPtr native__this, long time)
		{
			global::Com.Talnevio.Chipsim.Model.OperationInfo __this = global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.SetTime (time);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo']/method[@name='setTime' and count(parameter)=1 and parameter[1][@type='long']]"
		[Register ("setTime", "(J)V", "GetSetTime_JHandler")]
		public virtual unsafe void SetTime (long time)
		{
			const string __id = "setTime.(J)V";
			
			// A primitive argument holds no reference, so nothing is freed after the call.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (time);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']"
		[global::Android.Runtime.Register ("com/talnevio/chipsim/model/OperationInfo$Type", DoNotGenerateAcw=true)]
		public sealed class Type : global::Java.Lang.Enum {

			/// <summary>
			/// Separate member table for the nested Java enum. It hides the outer _members, so the
			/// enum's fields and methods resolve against its own class.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/model/OperationInfo$Type", typeof (Type));
			/// <summary>
			/// The new modifier hides the base class_ref. It returns the enum's class handle, not
			/// the OperationInfo class handle.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Gives the runtime the enum's member table instead of the outer class's table.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Returns the enum's Java class handle.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			/// <summary>
			/// Returns the managed type that the enum's member table was created with.
			/// </summary>
			[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
			[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// The only constructor, used internally to wrap Java references. Enum peers are
			/// obtained from the static properties and methods below, never created in C#.
			/// </summary>
			internal Type (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/field[@name='GLOBAL']"
			[Register ("GLOBAL")]
			public static global::Com.Talnevio.Chipsim.Model.OperationInfo.Type Global {
				// Each read fetches the Java static field again. GetObject takes over the returned
				// local reference and gives back the peer for it.
				get {
					const string __id = "GLOBAL.Lcom/talnevio/chipsim/model/OperationInfo$Type;";
					var __rm = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo.Type> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/field[@name='IMSI']"
			[Register ("IMSI")]
			public static global::Com.Talnevio.Chipsim.Model.OperationInfo.Type Imsi {
				// Same lookup as Global, for the IMSI constant.
				get {
					const string __id = "IMSI.Lcom/talnevio/chipsim/model/OperationInfo$Type;";
					var __rm = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo.Type> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/field[@name='INDEX']"
			[Register ("INDEX")]
			public static global::Com.Talnevio.Chipsim.Model.OperationInfo.Type Index {
				// Same lookup as Global, for the INDEX constant.
				get {
					const string __id = "INDEX.Lcom/talnevio/chipsim/model/OperationInfo$Type;";
					var __rm = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo.Type> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/field[@name='MCC']"
			[Register ("MCC")]
			public static global::Com.Talnevio.Chipsim.Model.OperationInfo.Type Mcc {
				// Same lookup as Global, for the MCC constant.
				get {
					const string __id = "MCC.Lcom/talnevio/chipsim/model/OperationInfo$Type;";
					var __rm = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo.Type> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/field[@name='TIME']"
			[Register ("TIME")]
			public static global::Com.Talnevio.Chipsim.Model.OperationInfo.Type Time {
				// Same lookup as Global, for the TIME constant.
				get {
					const string __id = "TIME.Lcom/talnevio/chipsim/model/OperationInfo$Type;";
					var __rm = _members.StaticFields.GetObjectValue (__id);
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo.Type> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				}
			}

			/// <summary>
			/// Reads the int the Java enum reports for this constant. ForNumber takes that int as
			/// its input.
			/// </summary>
			public unsafe int Number {
				// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/method[@name='getNumber' and count(parameter)=0]"
				[Register ("getNumber", "()I", "")]
				get {
					const string __id = "getNumber.()I";
					
					// Calls getNumber through virtual dispatch on the Java side and returns the
					// primitive without any reference handling.
					var __rm = _members.InstanceMethods.InvokeAbstractInt32Method (__id, this, null);
					return __rm;
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/method[@name='forNumber' and count(parameter)=1 and parameter[1][@type='int']]"
			[Register ("forNumber", "(I)Lcom/talnevio/chipsim/model/OperationInfo$Type;", "")]
			public static unsafe global::Com.Talnevio.Chipsim.Model.OperationInfo.Type ForNumber (int value)
			{
				// Passes the int to the Java static forNumber and wraps the result as a Type peer.
				const string __id = "forNumber.(I)Lcom/talnevio/chipsim/model/OperationInfo$Type;";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo.Type> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lcom/talnevio/chipsim/model/OperationInfo$Type;", "")]
			public static unsafe global::Com.Talnevio.Chipsim.Model.OperationInfo.Type ValueOf (string? name)
			{
				const string __id = "valueOf.(Ljava/lang/String;)Lcom/talnevio/chipsim/model/OperationInfo$Type;";
				// The name is turned into a local Java string. The finally block frees it whether
				// valueOf returns or throws.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_name);
					// Calls the Java static valueOf; the returned local reference is handed to
					// GetObject.
					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
					return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.OperationInfo.Type> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='OperationInfo.Type']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lcom/talnevio/chipsim/model/OperationInfo$Type;", "")]
			public static unsafe global::Com.Talnevio.Chipsim.Model.OperationInfo.Type[] Values ()
			{
				// Calls the Java static values() and gets back one Java array reference.
				const string __id = "values.()[Lcom/talnevio/chipsim/model/OperationInfo$Type;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				// GetArray takes ownership of the Java array and builds a managed Type[] of
				// element peers, so callers get an ordinary C# array.
				return (global::Com.Talnevio.Chipsim.Model.OperationInfo.Type[]) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Com.Talnevio.Chipsim.Model.OperationInfo.Type));
			}
		}
	}
}
