namespace Plugin.MLoca
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
    }
}
