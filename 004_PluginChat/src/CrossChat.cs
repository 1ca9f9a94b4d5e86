/*
 * Hands out one shared IChat, a ChatImplementation built lazily on first access.
 */
using System;

namespace Plugin.Chat
{
    /// <summary>
    /// Cross platform Chat implemenations
    /// </summary>
    public static class CrossChat
    {
        /// <summary>
        /// PublicationOnly lets racing threads each build a ChatImplementation, but only one is
        /// published and every caller then sees that one; an exception thrown while building isn't
        /// cached, so a later access tries again.
        /// </summary>
        static Lazy<IChat> implementation = new Lazy<IChat>(() => CreateChat(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Current plugin implementation to use
        /// </summary>
        public static IChat Current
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

        static IChat CreateChat()
        {
            return new ChatImplementation();
        }

        internal static Exception NotImplementedInReferenceAssembly()
        {
            return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
        }
    }
}
