using System;

namespace Plugin.MLoca
{
    /// <summary>
    /// Cross platform MLoca implemenations
    /// </summary>
    public static class CrossMLoca
    {
        static Lazy<IMLoca> implementation = new Lazy<IMLoca>(() => new MLocaImplementation(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static IMLoca Current
        {
            get
            {
                return implementation.Value;
            }
        }
    }
}
