/*
 * Exposes the generated Android resource designer class in this namespace without adding members.
 */
namespace Plugin.Galrinor
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
    }
}
