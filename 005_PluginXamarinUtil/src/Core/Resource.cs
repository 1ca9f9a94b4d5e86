/*
 * Exposes the generated Android resource designer class under this library's namespace.
 */
#pragma warning disable 1591

namespace Plugin.XamarinUtil.Core {
	
	
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
		
		public Resource() {
		}
	}
}
#pragma warning restore 1591
