/*
 * Wraps a Java function-info object for managed code. It has no members beyond the JNI plumbing,
 * so an instance only comes from a Java reference handed to C# through the protected handle
 * constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Model {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='FunctionInfo']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/model/FunctionInfo", DoNotGenerateAcw=true)]
	public class FunctionInfo : global::Java.Lang.Object {

		/// <summary>
		/// Binds this type to its Java class for every JNI lookup.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/model/FunctionInfo", typeof (FunctionInfo));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected FunctionInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
	}
}
