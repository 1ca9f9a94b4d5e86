/*
 * Startup phases; None is zero, so it is the default.
 */
namespace Galrinor.Droid.Initializing
{
    public enum AndroidStartupStatus
    {
        None,
        Booting,
        BootCompleted
    }
}
