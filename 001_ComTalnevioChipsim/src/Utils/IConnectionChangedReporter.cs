using Android.Runtime;

namespace Com.Talnevio.Chipsim.Utils
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talnevio.chipsim.utils']/interface[@name='ConnectionChangedReporter']"
	[Register ("com/talnevio/chipsim/utils/ConnectionChangedReporter", "", "Com.Talnevio.Chipsim.Utils.IConnectionChangedReporterInvoker")]
	public interface IConnectionChangedReporter : IJavaObject
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talnevio.chipsim.utils']/interface[@name='ConnectionChangedReporter']/method[@name='setOnConnectionStatusListener' and count(parameter)=1 and parameter[1][@type='com.talnevio.chipsim.utils.ConnectionChangedListener']]"
		[Register ("setOnConnectionStatusListener", "(Lcom/talnevio/chipsim/utils/ConnectionChangedListener;)V", "GetSetOnConnectionStatusListener_Lcom_talnevio_chipsim_utils_ConnectionChangedListener_Handler:Com.Talnevio.Chipsim.Utils.IConnectionChangedReporterInvoker, talnevio")]
		void SetOnConnectionStatusListener (Com.Talnevio.Chipsim.Utils.IConnectionChangedListener listener);
	}
}
