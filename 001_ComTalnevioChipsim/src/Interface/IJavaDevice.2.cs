using System;
using Android.Runtime;

namespace Com.Talnevio.Chipsim.Interface
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talnevio.chipsim.Interface']/interface[@name='IJavaDevice']"
	[Register ("com/talnevio/chipsim/Interface/IJavaDevice", "", "Com.Talnevio.Chipsim.Interface.IJavaDeviceInvoker")]
	public interface IJavaDevice : IAPDUInterface, IDeviceInterface
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.Interface']/interface[@name='IJavaDevice']/method[@name='open' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[Register ("open", "(Ljava/lang/String;I)Z", "GetOpen_Ljava_lang_String_IHandler:Com.Talnevio.Chipsim.Interface.IJavaDeviceInvoker, talnevio")]
		bool Open (string p0, int p1);
	}
}
