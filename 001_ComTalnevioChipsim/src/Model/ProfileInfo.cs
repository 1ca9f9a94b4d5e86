/*
 * Wraps a Java profile-info object and exposes its id, IMSI and APN. Each read calls the matching
 * Java getter through JNI, so nothing is cached on the managed side and every access crosses into
 * Java. All three getters go through the shared static member table, keyed by the getter's name
 * and JNI signature.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Model {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='ProfileInfo']"
	[global::Android.Runtime.Register ("com/talnevio/chipsim/model/ProfileInfo", DoNotGenerateAcw=true)]
	public class ProfileInfo : global::Java.Lang.Object {

		/// <summary>
		/// Shared by every instance; it resolves the Java class once and caches the method IDs for
		/// the getters below.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/talnevio/chipsim/model/ProfileInfo", typeof (ProfileInfo));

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
		/// Used when Java hands over an existing object; there is no managed constructor that
		/// creates a new Java instance.
		/// </summary>
		protected ProfileInfo (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='ProfileInfo']/method[@name='getId' and count(parameter)=0]"
		public virtual unsafe int Id {
			[Register ("getId", "()I", "")]
			get {
				const string __id = "getId.()I";
				// The int comes back as a primitive, so no JNI reference has to be released.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='ProfileInfo']/method[@name='getIMSI' and count(parameter)=0]"
		public virtual unsafe string IMSI {
			[Register ("getIMSI", "()Ljava/lang/String;", "")]
			get {
				const string __id = "getIMSI.()Ljava/lang/String;";
				// The string result arrives as a local reference that GetString releases after
				// conversion.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.model']/class[@name='ProfileInfo']/method[@name='getAPN' and count(parameter)=0]"
		public virtual unsafe global::Com.Talnevio.Chipsim.Model.APNInfo APN {
			[Register ("getAPN", "()Lcom/talnevio/chipsim/model/APNInfo;", "")]
			get {
				const string __id = "getAPN.()Lcom/talnevio/chipsim/model/APNInfo;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// The returned Java object is wrapped as a managed APNInfo, and that wrapper takes
				// over the local reference.
				return global::Java.Lang.Object.GetObject<global::Com.Talnevio.Chipsim.Model.APNInfo> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
	}
}
