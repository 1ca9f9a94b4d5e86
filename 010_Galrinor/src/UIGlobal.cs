using Galrinor.Shared;

namespace Galrinor
{
    /// <summary>
    /// UI globals of the handset build, set before the app is built.
    /// </summary>
    public static class UIGlobal
    {
        /// <summary>
        /// This build is the handset's: its screens, themes and key handling are the Handy ones.
        /// </summary>
        public static void Initialize()
        {
            ViewSettings.Layout = GalrinorViewLayouts.Handy;
        }
    }
}
