namespace  Galrinor.Android.IM550
{
	public partial class Resource: global::_Microsoft.Android.Resource.Designer.ResourceConstant
	{	
	public Resource ()
			: base ()
		{
		}
	}
}
