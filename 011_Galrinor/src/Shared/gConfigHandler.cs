namespace Galrinor.Shared
{
    /// <summary>
    /// The app's fixed configuration.
    /// </summary>
    public static class gConfigHandler
    {
        /// <summary>
        /// Whether the developer menu shows each of its menus ("True"/"False"), by command number.
        /// </summary>
        public static string[] DevelopMenus { get; } = { "True", "True", "True", "True", "True", "True", "True", "True", "True", "True", "True" };
    }
}
