using Android.Runtime;

namespace Com.Talnevio.Chipsim.Interface
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talnevio.chipsim.Interface']/interface[@name='IGetProfileCallback']"
	[Register ("com/talnevio/chipsim/Interface/IGetProfileCallback", "", "Com.Talnevio.Chipsim.Interface.IGetProfileCallbackInvoker")]
	public interface IGetProfileCallback : IJavaObject
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.Interface']/interface[@name='IGetProfileCallback']/method[@name='onComplete' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='com.talnevio.chipsim.model.ProfileInfo']]"
		[Register ("onComplete", "(ILcom/talnevio/chipsim/model/ProfileInfo;)V", "GetOnComplete_ILcom_talnevio_chipsim_model_ProfileInfo_Handler:Com.Talnevio.Chipsim.Interface.IGetProfileCallbackInvoker, talnevio")]
		void OnComplete (int p0, global::Com.Talnevio.Chipsim.Model.ProfileInfo p1);
	}
}
