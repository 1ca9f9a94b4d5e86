/*
 * Makes the generated Android resource designer class available in the app namespace.
 */
namespace Galrinor.Android.Handy {
    public class Resource : _Microsoft.Android.Resource.Designer.Resource {

	}
}
