using System;
using Android.Runtime;

namespace Com.Talnevio.Chipsim.Interface
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talnevio.chipsim.Interface']/interface[@name='IGetIccidCallback']"
	[Register ("com/talnevio/chipsim/Interface/IGetIccidCallback", "", "Com.Talnevio.Chipsim.Interface.IGetIccidCallbackInvoker")]
	public interface IGetIccidCallback : IJavaObject
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.Interface']/interface[@name='IGetIccidCallback']/method[@name='onComplete' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String']]"
		[Register ("onComplete", "(ILjava/lang/String;)V", "GetOnComplete_ILjava_lang_String_Handler:Com.Talnevio.Chipsim.Interface.IGetIccidCallbackInvoker, talnevio")]
		void OnComplete (int p0, string p1);
	}
}
