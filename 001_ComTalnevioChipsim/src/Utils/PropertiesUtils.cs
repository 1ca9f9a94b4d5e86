/*
 * Binds PropertiesUtils, whose static properties read and write device settings, some as ints and
 * some as strings, through paired Java getter and setter methods. It also provides a read-only
 * flag and LoadProperties and StoreProperties, which move a Java Properties object to and from a
 * path. Every accessor calls the matching Java static method through _members, so the values live
 * on the Java side and each read asks Java again. Int values go straight into the argument slot.
 * Strings and the Properties object travel as JNI references, and each string reference is created
 * and deleted around its call. A public no-argument constructor creates a Java instance, although
 * the other public members shown are static.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Utils {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/utils/PropertiesUtils", DoNotGenerateAcw=true)]
	public class PropertiesUtils : global::Java.Lang.Object {

		/// <summary>
		/// Handle of the Java class com/talnevio/chipsim/utils/PropertiesUtils, taken from _members.
		/// </summary>
		internal static IntPtr class_ref {
			// Java class handle from _members, for raw JNI access.
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Member table shared by every PropertiesUtils wrapper; the base Java.Lang.Object uses it
		/// for its lookups.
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
		/// Together with ThresholdType, this lets the runtime tell a plain PropertiesUtils wrapper
		/// from a managed subclass.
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
		/// Wraps a Java reference handed in by the runtime; transfer sets whether the wrapper owns
		/// that reference.
		/// </summary>
		protected PropertiesUtils (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Every static call in this class is resolved against the Java class named here.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/talnevio/chipsim/utils/PropertiesUtils", typeof (PropertiesUtils));

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/constructor[@name='PropertiesUtils' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PropertiesUtils () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// ()V is the JNI signature of the no-argument Java constructor.
			const string __id = "()V";

			// Skips creation when a Java object is already attached, so this peer never gets a
			// second one.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			try {

				// There are no arguments, so null is passed. The runtime type is passed so that a
				// managed subclass gets its own Java class.
				var __o = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				// The wrapper takes over the new local reference.
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor once the handle is set.
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='getDeviceATMode' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='setDeviceATMode' and count(parameter)=1 and parameter[1][@type='int']]"
		public static unsafe int DeviceATMode {
			// The getter and setter bind to two separate Java static methods. The int comes back
			// as a JNI int, so there is no reference to free.
			[Register ("getDeviceATMode", "()I", "")]
			get {
				const string __id = "getDeviceATMode.()I";
				var __rm = _members.StaticMethods.InvokeInt32Method (__id, null);
				return __rm;
			}
			[Register ("setDeviceATMode", "(I)V", "")]
			set {
				const string __id = "setDeviceATMode.(I)V";
				// One stack slot holds the int by value, so nothing needs releasing and no finally
				// block is used.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='getDeviceBaudrate' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='setDeviceBaudrate' and count(parameter)=1 and parameter[1][@type='int']]"
		public static unsafe int DeviceBaudrate {
			[Register ("getDeviceBaudrate", "()I", "")]
			get {
				// Reads the current value from Java, not from a managed field.
				const string __id = "getDeviceBaudrate.()I";
				var __rm = _members.StaticMethods.InvokeInt32Method (__id, null);
				return __rm;
			}
			[Register ("setDeviceBaudrate", "(I)V", "")]
			set {
				const string __id = "setDeviceBaudrate.(I)V";
				// The int is passed as is, so the setter does no conversion or range check here.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='getDeviceCom' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='setDeviceCom' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		public static unsafe string DeviceCom {
			[Register ("getDeviceCom", "()Ljava/lang/String;", "")]
			get {
				// Static String getter; GetString converts the result and releases its local
				// reference.
				const string __id = "getDeviceCom.()Ljava/lang/String;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setDeviceCom", "(Ljava/lang/String;)V", "")]
			set {
				const string __id = "setDeviceCom.(Ljava/lang/String;)V";
				// The new value becomes a local JNI string, which the finally block deletes after
				// the Java setter returns or throws.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.StaticMethods.InvokeVoidMethod (__id, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='getDeviceIp' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='setDeviceIp' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		public static unsafe string DeviceIp {
			[Register ("getDeviceIp", "()Ljava/lang/String;", "")]
			get {
				const string __id = "getDeviceIp.()Ljava/lang/String;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				// Like DeviceCom, this converts the result and releases the local reference in one
				// step.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setDeviceIp", "(Ljava/lang/String;)V", "")]
			set {
				const string __id = "setDeviceIp.(Ljava/lang/String;)V";
				// Same reference handling as the DeviceCom setter.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.StaticMethods.InvokeVoidMethod (__id, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='getDeviceMcc' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='setDeviceMcc' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		public static unsafe string DeviceMcc {
			[Register ("getDeviceMcc", "()Ljava/lang/String;", "")]
			get {
				const string __id = "getDeviceMcc.()Ljava/lang/String;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				// The returned string is built from the Java result on every read.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
			[Register ("setDeviceMcc", "(Ljava/lang/String;)V", "")]
			set {
				const string __id = "setDeviceMcc.(Ljava/lang/String;)V";
				// The local string is deleted in the finally block below once setDeviceMcc has
				// run.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue (native_value);
					_members.StaticMethods.InvokeVoidMethod (__id, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='getDevicePort' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='setDevicePort' and count(parameter)=1 and parameter[1][@type='int']]"
		public static unsafe int DevicePort {
			[Register ("getDevicePort", "()I", "")]
			get {
				// The int getter is paired with setDevicePort below under the same property.
				const string __id = "getDevicePort.()I";
				var __rm = _members.StaticMethods.InvokeInt32Method (__id, null);
				return __rm;
			}
			[Register ("setDevicePort", "(I)V", "")]
			set {
				const string __id = "setDevicePort.(I)V";
				// The int is passed by value in a single slot.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='getDeviceSleepTime' and count(parameter)=0]"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='setDeviceSleepTime' and count(parameter)=1 and parameter[1][@type='int']]"
		public static unsafe int DeviceSleepTime {
			[Register ("getDeviceSleepTime", "()I", "")]
			get {
				// The value is kept by Java; reading it back goes through getDeviceSleepTime.
				const string __id = "getDeviceSleepTime.()I";
				var __rm = _members.StaticMethods.InvokeInt32Method (__id, null);
				return __rm;
			}
			[Register ("setDeviceSleepTime", "(I)V", "")]
			set {
				const string __id = "setDeviceSleepTime.(I)V";
				// Same single-slot int call as the other int setters.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='isFunctionEditable' and count(parameter)=0]"
		public static unsafe bool IsFunctionEditable {
			// Getter only, with no setter, so managed code cannot change this value. It comes back
			// directly as a JNI boolean.
			[Register ("isFunctionEditable", "()Z", "")]
			get {
				const string __id = "isFunctionEditable.()Z";
				var __rm = _members.StaticMethods.InvokeBooleanMethod (__id, null);
				return __rm;
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='loadProperties' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("loadProperties", "(Ljava/lang/String;)Ljava/util/Properties;", "")]
		public static unsafe global::Java.Util.Properties LoadProperties (string path)
		{
			// The path goes to Java as a local JNI string, which is freed in the finally block.
			IntPtr native_path = JNIEnv.NewString (path);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_path);
				// Java returns the Properties object as a local reference.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("loadProperties.(Ljava/lang/String;)Ljava/util/Properties;", __args);
				// Wraps that reference as Java.Util.Properties and hands the local reference over
				// to the wrapper.
				return global::Java.Lang.Object.GetObject<global::Java.Util.Properties> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_path);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='PropertiesUtils']/method[@name='storeProperties' and count(parameter)=2 and parameter[1][@type='java.util.Properties'] and parameter[2][@type='java.lang.String']]"
		[Register ("storeProperties", "(Ljava/util/Properties;Ljava/lang/String;)V", "")]
		public static unsafe void StoreProperties (global::Java.Util.Properties prop, string path)
		{
			// Only the path needs a new reference; prop's existing handle is passed unchanged.
			IntPtr native_path = JNIEnv.NewString (path);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// A null prop is sent to Java as a zero handle.
				__args [0] = new JniArgumentValue (prop == null ? IntPtr.Zero : ((global::Java.Lang.Object) prop).Handle);
				__args [1] = new JniArgumentValue (native_path);
				_members.StaticMethods.InvokeVoidMethod ("storeProperties.(Ljava/util/Properties;Ljava/lang/String;)V", __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_path);
				// Keeps prop reachable until after the Java call, so its wrapper cannot be
				// collected and its handle released while Java is still using the argument.
				global::System.GC.KeepAlive (prop);
			}
		}
	}
}
