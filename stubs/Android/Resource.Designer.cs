// Stand-in for the resource designer that the Android build generates (Resource, the ids the code
// uses). Ids are added here as the parts that read them come in.
namespace _Microsoft.Android.Resource.Designer
{
	public class Resource
	{
	}
}
