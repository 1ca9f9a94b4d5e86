/*
 * Declares the Java profile and function operations of a controller: download, delete and switch
 * profiles, list all profiles or read the current one, read and set a function, and read the
 * ICCID. No method returns a value. Each result comes back through the callback object passed
 * last, whose OnComplete receives an int; IGetAllProfilesCallback and IGetFunctionCallback also
 * receive data. Parameters keep their positional names, and their Java types are fixed by the JNI
 * signature in each Register attribute.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/IChipSIMController", "", "Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker")]
	public interface IChipSIMController : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		/// <summary>
		/// OperationInfo is passed as a Java object reference, and the shared ICommonCallback
		/// reports back with only an int.
		/// </summary>
		[Register ("deleteProfile", "(Ljava/lang/String;Lcom/talnevio/chipsim/model/OperationInfo;Lcom/talnevio/chipsim/Interface/ICommonCallback;)V", "GetDeleteProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_Handler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker, talnevio")]
		void DeleteProfile (string p0, global::Com.Talnevio.Chipsim.Model.OperationInfo p1, global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2);

		/// <summary>
		/// Takes three strings and no OperationInfo, unlike deleteProfile and switchToProfile.
		/// </summary>
		[Register ("downloadProfile", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Lcom/talnevio/chipsim/Interface/ICommonCallback;)V", "GetDownloadProfile_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_ICommonCallback_Handler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker, talnevio")]
		void DownloadProfile (string p0, string p1, string p2, global::Com.Talnevio.Chipsim.Interface.ICommonCallback p3);

		/// <summary>
		/// Results arrive as a ProfileInfo array in IGetAllProfilesCallback.OnComplete.
		/// </summary>
		[Register ("getAllProfiles", "(Ljava/lang/String;Lcom/talnevio/chipsim/model/OperationInfo;Lcom/talnevio/chipsim/Interface/IGetAllProfilesCallback;)V", "GetGetAllProfiles_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_IGetAllProfilesCallback_Handler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker, talnevio")]
		void GetAllProfiles (string p0, global::Com.Talnevio.Chipsim.Model.OperationInfo p1, global::Com.Talnevio.Chipsim.Interface.IGetAllProfilesCallback p2);

		[Register ("getCurrentProfile", "(Ljava/lang/String;Lcom/talnevio/chipsim/Interface/IGetProfileCallback;)V", "GetGetCurrentProfile_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetProfileCallback_Handler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker, talnevio")]
		void GetCurrentProfile (string p0, global::Com.Talnevio.Chipsim.Interface.IGetProfileCallback p1);

		[Register ("getFunction", "(Ljava/lang/String;Lcom/talnevio/chipsim/Interface/IGetFunctionCallback;)V", "GetGetFunction_Ljava_lang_String_Lcom_talnevio_chipsim_Interface_IGetFunctionCallback_Handler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker, talnevio")]
		void GetFunction (string p0, global::Com.Talnevio.Chipsim.Interface.IGetFunctionCallback p1);

		[Register ("getIccid", "(Lcom/talnevio/chipsim/Interface/IGetIccidCallback;)V", "GetGetIccid_Lcom_talnevio_chipsim_Interface_IGetIccidCallback_Handler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker, talnevio")]
		void GetIccid (global::Com.Talnevio.Chipsim.Interface.IGetIccidCallback p0);

		/// <summary>
		/// FunctionInfo is the same model type that IGetFunctionCallback hands back, so a value
		/// read by GetFunction fits here.
		/// </summary>
		[Register ("setFunction", "(Ljava/lang/String;Lcom/talnevio/chipsim/model/FunctionInfo;Lcom/talnevio/chipsim/Interface/ICommonCallback;)V", "GetSetFunction_Ljava_lang_String_Lcom_talnevio_chipsim_model_FunctionInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_Handler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker, talnevio")]
		void SetFunction (string p0, global::Com.Talnevio.Chipsim.Model.FunctionInfo p1, global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2);

		/// <summary>
		/// Has the same parameter shape as DeleteProfile: a string, an OperationInfo and an
		/// ICommonCallback.
		/// </summary>
		[Register ("switchToProfile", "(Ljava/lang/String;Lcom/talnevio/chipsim/model/OperationInfo;Lcom/talnevio/chipsim/Interface/ICommonCallback;)V", "GetSwitchToProfile_Ljava_lang_String_Lcom_talnevio_chipsim_model_OperationInfo_Lcom_talnevio_chipsim_Interface_ICommonCallback_Handler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerInvoker, talnevio")]
		void SwitchToProfile (string p0, global::Com.Talnevio.Chipsim.Model.OperationInfo p1, global::Com.Talnevio.Chipsim.Interface.ICommonCallback p2);

	}
}
