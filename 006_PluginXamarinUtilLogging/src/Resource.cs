/*
 * Exposes the generated Android resource designer class under this library's namespace.
 */
namespace Plugin.XamarinUtil.Logging
{
	public class Resource : _Microsoft.Android.Resource.Designer.Resource
	{
	}
}
