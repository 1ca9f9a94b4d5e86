/*
 * Wraps a Java device-info object for managed code and reads its IMEI through the Java getter over
 * JNI on every access. Instances only come from existing Java references. All members share one
 * static JNI member table that binds this type to its Java class.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Model {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='DeviceInfo']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/model/DeviceInfo", DoNotGenerateAcw=true)]
	public class DeviceInfo : global::Java.Lang.Object {

		/// <summary>
		/// One table per type; it resolves and caches the Java class and the method IDs looked up
		/// by the name-plus-signature keys used below.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/model/DeviceInfo", typeof (DeviceInfo));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java reference, and transfer says whether this wrapper takes ownership
		/// of the handle.
		/// </summary>
		protected DeviceInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='DeviceInfo']/method[@name='getIMEI' and count(parameter)=0]"
		public virtual unsafe string IMEI {
			[Register ("getIMEI", "()Ljava/lang/String;", "")]
			get {
				const string __id = "getIMEI.()Ljava/lang/String;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// TransferLocalRef lets the conversion release the local JNI reference once the
				// Java string has been turned into a .NET string.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
	}
}
