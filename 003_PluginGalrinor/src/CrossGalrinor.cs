using System;

namespace Plugin.Galrinor
{
    /// <summary>
    /// Cross platform Galrinor implemenations
    /// </summary>
    public static class CrossGalrinor
    {
        /// <summary>
        /// PublicationOnly: if two threads race on first use, each may build a GalrinorImplementation
        /// and one instance wins. A throwing factory is not cached, so the next access tries again.
        /// </summary>
        static Lazy<IGalrinor> implementation = new Lazy<IGalrinor>(() => CreateGalrinor(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static IGalrinor Current
        {
            get
            {
                var ret = implementation.Value;
                if (ret == null)
                {
                    throw NotImplementedInReferenceAssembly();
                }
                return ret;
            }
        }

        public static bool IsSupported
        {
            get
            {
                return implementation.Value == null ? false : true;
            }
        }

        static IGalrinor CreateGalrinor()
        {
            return new GalrinorImplementation();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
