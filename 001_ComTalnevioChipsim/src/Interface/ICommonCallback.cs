/*
 * Declares the one-method callback that download, delete, switch and set-function on
 * IChipSIMController use to report back with a single int.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/ICommonCallback", "", "Com.Talnevio.Chipsim.Interface.ICommonCallbackInvoker")]
	public interface ICommonCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		[Register ("onComplete", "(I)V", "GetOnComplete_IHandler:Com.Talnevio.Chipsim.Interface.ICommonCallbackInvoker, talnevio")]
		void OnComplete (int p0);

	}
}
