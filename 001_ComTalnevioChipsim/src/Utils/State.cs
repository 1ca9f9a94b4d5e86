/*
 * Binds the sealed Java class State, which carries integer connection-state codes copied into C#
 * as constants. The codes run from -1 for StateException through 4 for StateTimeOut, with 0 for
 * StateDisconnected. Because they are C# const fields, their values are compiled into calling code
 * and reading them makes no Java call. A change on the Java side therefore shows up only after
 * these constants are changed to match. A public constructor creates a Java State object. The
 * nested Companion type wraps State$Companion and carries only the peer plumbing, with no methods
 * of its own.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Utils {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']"
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Style", "IDE1006:Naming Styles", Justification = "Temporary, remove with next API breaking release")]
	[global::Android.Runtime.Register ("com/talnevio/chipsim/utils/State", DoNotGenerateAcw=true)]
	public sealed class State : global::Java.Lang.Object {

		/// <summary>
		/// Handle of the Java class com/talnevio/chipsim/utils/State, taken from _members.
		/// </summary>
		internal static IntPtr class_ref {
			// Class handle read from _members, for raw JNI access.
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Member table shared by all State wrappers.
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
		/// State is sealed, so an instance's type is always State itself. The runtime's comparison
		/// against this threshold therefore never finds a managed subclass.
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
		/// Internal, so only code in this assembly can wrap an existing Java State reference.
		/// </summary>
		internal State (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Table keyed by the Java class name, which must match the Register attribute.
		/// </summary>
		static readonly JniPeerMembers _members =  new XAPeerMembers ("com/talnevio/chipsim/utils/State", typeof (State));

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']/field[@name='STATE_CONNECTED']"
		[Register ("STATE_CONNECTED")]
		public const int StateConnected = (int) 2;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']/field[@name='STATE_CONNECTING']"
		[Register ("STATE_CONNECTING")]
		public const int StateConnecting = (int) 1;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']/field[@name='STATE_DISCONNECTED']"
		[Register ("STATE_DISCONNECTED")]
		public const int StateDisconnected = (int) 0;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']/field[@name='STATE_DISCONNECTING']"
		[Register ("STATE_DISCONNECTING")]
		public const int StateDisconnecting = (int) 3;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']/field[@name='STATE_EXCEPTION']"
		[Register ("STATE_EXCEPTION")]
		public const int StateException = (int) -1;

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']/field[@name='STATE_TIME_OUT']"
		[Register ("STATE_TIME_OUT")]
		public const int StateTimeOut = (int) 4;

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']/constructor[@name='State' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe State () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// JNI signature of the no-argument constructor.
			const string __id = "()V";

			// Returns at once if a Java object is already attached to this peer.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// There are no argument references, so the finally block has nothing to release.
			try {

				// Because State is sealed, GetType() here is always State, so the Java State class
				// itself is instantiated.
				var __o = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), null);
				// The wrapper takes over the new local reference.
				SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor after the handle is set.
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			} finally {
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.utils']/class[@name='State']/class[@name='Companion']"
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Style", "IDE1006:Naming Styles", Justification = "Temporary, remove with next API breaking release")]
		[global::Android.Runtime.Register ("com/talnevio/chipsim/utils/State$Companion", DoNotGenerateAcw=true)]
		public sealed class Companion : global::Java.Lang.Object {

			/// <summary>
			/// Companion's own class handle, separate from State's, because its table names
			/// State$Companion.
			/// </summary>
			internal static IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			/// <summary>
			/// Returns Companion's member table, not State's.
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
			/// Companion is also sealed, so its instances always match this threshold.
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
			/// The only constructor is internal, so managed code outside this assembly cannot
			/// create or wrap a Companion directly.
			/// </summary>
			internal Companion (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// The $ is the JNI form for a nested class name, so this resolves the class Companion
			/// nested inside State.
			/// </summary>
			static readonly JniPeerMembers _members =  new XAPeerMembers ("com/talnevio/chipsim/utils/State$Companion", typeof (Companion));
		}
	}
}
