/*
 * Exposes two static Java methods of NativeUtils, loadLibrary and loadLibraryFromJar, which each
 * take one path string, plus a string constant. Each call turns the path into a JNI local
 * reference, invokes the static method by name and signature through _members, and deletes the
 * reference in a finally block. No instance is needed for either call, and the class has no public
 * constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Utils {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='NativeUtils']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/utils/NativeUtils", DoNotGenerateAcw=true)]
	public class NativeUtils : global::Java.Lang.Object {

		/// <summary>
		/// Handle of the Java class com/talnevio/chipsim/utils/NativeUtils, resolved through
		/// _members, for code that needs raw JNI access to this type.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Returns the member table shared by every NativeUtils wrapper, so base-class lookups go
		/// to this Java class.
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
		/// Together with ThresholdType, this lets the runtime tell a NativeUtils wrapper from a
		/// managed subclass.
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
		/// Used by the runtime to wrap a Java reference it already has; transfer decides who owns
		/// that reference.
		/// </summary>
		protected NativeUtils (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Lookup table for this class's Java members. The class name here must match the Register
		/// attribute on the class.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/talnevio/chipsim/utils/NativeUtils", typeof (NativeUtils));

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='NativeUtils']/field[@name='NATIVE_FOLDER_PATH_PREFIX']"
		[Register ("NATIVE_FOLDER_PATH_PREFIX")]
		public const string NativeFolderPathPrefix = (string) "nativeutils";

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='NativeUtils']/method[@name='loadLibrary' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("loadLibrary", "(Ljava/lang/String;)V", "")]
		public static unsafe void LoadLibrary (string path)
		{
			// The path becomes a JNI local reference that the finally block frees, including when
			// the Java call throws.
			IntPtr native_path = JNIEnv.NewString (path);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_path);
				// Static call resolved by name plus the JNI signature (Ljava/lang/String;)V: one
				// String goes in and nothing comes back.
				_members.StaticMethods.InvokeVoidMethod ("loadLibrary.(Ljava/lang/String;)V", __args);
			} finally {
				// Deleting the reference here keeps repeated calls from using up local reference
				// slots.
				JNIEnv.DeleteLocalRef (native_path);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='NativeUtils']/method[@name='loadLibraryFromJar' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("loadLibraryFromJar", "(Ljava/lang/String;)V", "")]
		public static unsafe void LoadLibraryFromJar (string path)
		{
			// Same steps as LoadLibrary; only the Java method name differs. A change to one
			// method's signature does not carry over to the other.
			IntPtr native_path = JNIEnv.NewString (path);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_path);
				// Called without an instance, so it needs no Handle, only the class table in
				// _members.
				_members.StaticMethods.InvokeVoidMethod ("loadLibraryFromJar.(Ljava/lang/String;)V", __args);
			} finally {
				// Frees the path string whether or not loadLibraryFromJar succeeded.
				JNIEnv.DeleteLocalRef (native_path);
			}
		}
	}
}
