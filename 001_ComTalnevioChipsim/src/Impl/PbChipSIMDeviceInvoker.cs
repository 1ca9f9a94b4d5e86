/*
 * Declares the abstract Open bound to the Java open method and supplies PbChipSIMDeviceInvoker, a
 * concrete subclass that can wrap an existing Java object of this abstract class. The invoker
 * keeps its own member table and implements Open and Close by calling straight into Java,
 * converting the string argument to a local reference that is deleted afterward.
 */
using System;
using Android.Runtime;
using Com.Talnevio.Chipsim.Interface;
using Android.OS;
using Java.Lang;

namespace Com.Talnevio.Chipsim.Impl
{
    public abstract partial class PbChipSIMDevice {
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='PbChipSIMDevice']/method[@name='open' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[Android.Runtime.RegisterAttribute ("open", "(Ljava/lang/String;I)Z", "GetOpen_Ljava_lang_String_IHandler")]
		public abstract bool Open (string p0, int p1);
	}

	[global::Android.Runtime.RegisterAttribute ("com/talnevio/chipsim/impl/PbChipSIMDevice", DoNotGenerateAcw=true)]
	internal class PbChipSIMDeviceInvoker : global::Com.Talnevio.Chipsim.Impl.PbChipSIMDevice {

		public PbChipSIMDeviceInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (handle, transfer) {}

		/// <summary>
		/// Registered with the invoker type, so ThresholdType below reports PbChipSIMDeviceInvoker
		/// rather than the abstract base.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/impl/PbChipSIMDevice", typeof (PbChipSIMDeviceInvoker));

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

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='PbChipSIMDevice']/method[@name='open' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[Android.Runtime.RegisterAttribute ("open", "(Ljava/lang/String;I)Z", "GetOpen_Ljava_lang_String_IHandler")]
		public override unsafe bool Open (string p0, int p1)
		{
			const string __id = "open.(Ljava/lang/String;I)Z";

			// p0 becomes a Java string local reference that the finally block deletes whether the
			// call returns or throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
				__args [0] = new global::Java.Interop.JniArgumentValue (native_p0);
				__args [1] = new global::Java.Interop.JniArgumentValue (p1);
				// Calls the Java open method on the wrapped object and returns its boolean
				// unchanged.
				var __rm = _members.InstanceMethods.InvokeAbstractBooleanMethod (__id, this, __args);
				return __rm;
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.impl']/class[@name='PbChipSIMDevice']/method[@name='close' and count(parameter)=0]"
		[Android.Runtime.RegisterAttribute ("close", "()V", "GetCloseHandler")]
		public override unsafe void Close ()
		{
			const string __id = "close.()V";

			try {
				// No arguments, so null is passed; the finally block has nothing to release.
				_members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, null);
			} finally {
			}
		}
	}
}
