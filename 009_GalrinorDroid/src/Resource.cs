namespace Galrinor.Droid {
    /// <summary>
    /// Exposes the generated resource IDs under this namespace (the class the Android build generates).
    /// </summary>
    public class Resource : _Microsoft.Android.Resource.Designer.Resource {

	}
}
