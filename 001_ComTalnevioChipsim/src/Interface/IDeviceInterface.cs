/*
 * Declares device lifecycle operations bound to Java: read DeviceInfo, close, reset the modem, and
 * pass four strings to the device. SelfDevice has members bound to the same Java names and
 * signatures.
 */
using Android.Runtime;
using System;
using System.Runtime.CompilerServices;
using Java.Interop;

namespace Com.Talnevio.Chipsim.Interface
{
	[Register ("com/talnevio/chipsim/Interface/IDeviceInterface", "", "Com.Talnevio.Chipsim.Interface.IDeviceInterfaceInvoker")]
	public interface IDeviceInterface : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		/// <summary>
		/// Read-only: only the Java getter getDeviceInfo is bound.
		/// </summary>
		global::Com.Talnevio.Chipsim.Model.DeviceInfo DeviceInfo {
			[Register ("getDeviceInfo", "()Lcom/talnevio/chipsim/model/DeviceInfo;", "GetGetDeviceInfoHandler:Com.Talnevio.Chipsim.Interface.IDeviceInterfaceInvoker, talnevio")]
			get;
		}

		[Register ("close", "()V", "GetCloseHandler:Com.Talnevio.Chipsim.Interface.IDeviceInterfaceInvoker, talnevio")]
		void Close ();

		[Register ("notifyDevice", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "GetNotifyDevice_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler:Com.Talnevio.Chipsim.Interface.IDeviceInterfaceInvoker, talnevio")]
		void NotifyDevice (string p0, string p1, string p2, string p3);

		[Register ("resetModem", "()V", "GetResetModemHandler:Com.Talnevio.Chipsim.Interface.IDeviceInterfaceInvoker, talnevio")]
		void ResetModem ();

	}
}
