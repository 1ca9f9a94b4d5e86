/*
 * Declares a generic Java request method that takes an int, a payload and a DirectDataCallback. T
 * is erased to Java.Lang.Object, so nothing checks that the payload matches what the callback
 * later receives.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/DirectDataInterface", "", "Com.Talnevio.Chipsim.Interface.IDirectDataInterfaceInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
	public interface IDirectDataInterface : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		[Register ("request", "(ILjava/lang/Object;Lcom/talnevio/chipsim/Interface/DirectDataCallback;)V", "GetRequest_ILjava_lang_Object_Lcom_talnevio_chipsim_Interface_DirectDataCallback_Handler:Com.Talnevio.Chipsim.Interface.IDirectDataInterfaceInvoker, talnevio")]
		void Request (int p0, global::Java.Lang.Object p1, global::Com.Talnevio.Chipsim.Interface.IDirectDataCallback p2);

	}
}
