/*
 * Declares a callback that receives an int and a payload. The Java interface is generic in T, but
 * T is erased, so the payload arrives as Java.Lang.Object and callers must cast it themselves.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/DirectDataCallback", "", "Com.Talnevio.Chipsim.Interface.IDirectDataCallbackInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
	public interface IDirectDataCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		[Register ("onComplete", "(ILjava/lang/Object;)V", "GetOnComplete_ILjava_lang_Object_Handler:Com.Talnevio.Chipsim.Interface.IDirectDataCallbackInvoker, talnevio")]
		void OnComplete (int p0, global::Java.Lang.Object p1);

	}
}
