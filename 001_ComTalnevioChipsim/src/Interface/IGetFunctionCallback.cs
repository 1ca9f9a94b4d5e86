/*
 * Declares the callback through which getFunction reports an int together with a FunctionInfo, the
 * same model type that setFunction accepts.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/IGetFunctionCallback", "", "Com.Talnevio.Chipsim.Interface.IGetFunctionCallbackInvoker")]
	public interface IGetFunctionCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		[Register ("onComplete", "(ILcom/talnevio/chipsim/model/FunctionInfo;)V", "GetOnComplete_ILcom_talnevio_chipsim_model_FunctionInfo_Handler:Com.Talnevio.Chipsim.Interface.IGetFunctionCallbackInvoker, talnevio")]
		void OnComplete (int p0, global::Com.Talnevio.Chipsim.Model.FunctionInfo p1);

	}
}
