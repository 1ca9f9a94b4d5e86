/*
 * Holds the shared log tag and a 120-hour post limit.
 */
namespace Plugin.Chat
{
    public class Constants
    {
        public const string Tag = "ChatXamarinSDK";

        public const double APP_PRESERVE_POST_MAX_HOURS = 24 * 5;
    }
}
