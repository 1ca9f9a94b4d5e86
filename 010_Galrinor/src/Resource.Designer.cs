namespace Galrinor
{
	public class Resource : _Microsoft.Android.Resource.Designer.Resource
	{
	}
}
