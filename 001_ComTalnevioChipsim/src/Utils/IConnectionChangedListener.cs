using Android.Runtime;

namespace Com.Talnevio.Chipsim.Utils
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talnevio.chipsim.utils']/interface[@name='ConnectionChangedListener']"
	[Register ("com/talnevio/chipsim/utils/ConnectionChangedListener", "", "Com.Talnevio.Chipsim.Utils.IConnectionChangedListenerInvoker")]
	public interface IConnectionChangedListener : IJavaObject
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/interface[@name='ConnectionChangedListener']/method[@name='onConnectionChanged' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("onConnectionChanged", "(I)V", "GetOnConnectionChanged_IHandler:Com.Talnevio.Chipsim.Utils.IConnectionChangedListenerInvoker, talnevio")]
		void OnConnectionChanged (int status);
	}
}
