/*
 * Declares the callback through which getAllProfiles reports an int together with the profiles;
 * the JNI signature declares a Java ProfileInfo array, which appears here as a managed array.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/IGetAllProfilesCallback", "", "Com.Talnevio.Chipsim.Interface.IGetAllProfilesCallbackInvoker")]
	public interface IGetAllProfilesCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		[Register ("onComplete", "(I[Lcom/talnevio/chipsim/model/ProfileInfo;)V", "GetOnComplete_IarrayLcom_talnevio_chipsim_model_ProfileInfo_Handler:Com.Talnevio.Chipsim.Interface.IGetAllProfilesCallbackInvoker, talnevio")]
		void OnComplete (int p0, global::Com.Talnevio.Chipsim.Model.ProfileInfo[] p1);

	}
}
