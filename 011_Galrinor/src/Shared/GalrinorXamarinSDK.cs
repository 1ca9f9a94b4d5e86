namespace Galrinor.Shared
{
    /// <summary>
    /// The Galrinor SDK, by its name: the log tag of the entries written for it.
    /// </summary>
    public static class GalrinorXamarinSDK
    {
    }
}
