/*
 * Declares a factory whose one method, getController, takes an int and returns an
 * IChipSIMController, which managed code receives through that interface's invoker type.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/IChipSIMControllerCreator", "", "Com.Talnevio.Chipsim.Interface.IChipSIMControllerCreatorInvoker")]
	public interface IChipSIMControllerCreator : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		[Register ("getController", "(I)Lcom/talnevio/chipsim/Interface/IChipSIMController;", "GetGetController_IHandler:Com.Talnevio.Chipsim.Interface.IChipSIMControllerCreatorInvoker, talnevio")]
		global::Com.Talnevio.Chipsim.Interface.IChipSIMController GetController (int p0);

	}
}
