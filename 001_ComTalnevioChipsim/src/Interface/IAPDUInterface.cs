/*
 * Declares the channel-level card operations: open and close a logical channel on a slot, reset a
 * slot, and send a command over a channel. Each Register attribute maps a member to a Java method
 * name and JNI signature, and names the invoker type used when a Java object that implements this
 * interface reaches managed code.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/IAPDUInterface", "", "Com.Talnevio.Chipsim.Interface.IAPDUInterfaceInvoker")]
	public interface IAPDUInterface : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		/// <summary>
		/// Each handler string ends in the assembly name "talnevio"; renaming the assembly breaks
		/// the lookup.
		/// </summary>
		[Register ("iccCloseLogicalChannel", "(II)Z", "GetIccCloseLogicalChannel_IIHandler:Com.Talnevio.Chipsim.Interface.IAPDUInterfaceInvoker, talnevio")]
		bool IccCloseLogicalChannel (int p0, int p1);

		[Register ("iccOpenLogicalChannel", "(ILjava/lang/String;I)[B", "GetIccOpenLogicalChannel_ILjava_lang_String_IHandler:Com.Talnevio.Chipsim.Interface.IAPDUInterfaceInvoker, talnevio")]
		byte[] IccOpenLogicalChannel (int p0, string p1, int p2);

		[Register ("iccReset", "(I)V", "GetIccReset_IHandler:Com.Talnevio.Chipsim.Interface.IAPDUInterfaceInvoker, talnevio")]
		void IccReset (int p0);

		/// <summary>
		/// p0 to p7 are positional and line up with SelfDevice's slot, channel, cla, instruction,
		/// p1, p2, p3 and data, in that order.
		/// </summary>
		[Register ("iccTransmitApduLogicalChannel", "(IIIIIIILjava/lang/String;)[B", "GetIccTransmitApduLogicalChannel_IIIIIIILjava_lang_String_Handler:Com.Talnevio.Chipsim.Interface.IAPDUInterfaceInvoker, talnevio")]
		byte[] IccTransmitApduLogicalChannel (int p0, int p1, int p2, int p3, int p4, int p5, int p6, string p7);

	}
}
