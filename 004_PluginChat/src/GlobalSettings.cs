/*
 * Static fields holding one channel and one user display-name converter for the whole process.
 */
namespace Plugin.Chat
{
    class GlobalSettings
    {
        public static IChannelDiaplayNameConverter ChannelDiaplayNameConverter;
        public static IUserDiaplayNameConverter UserDiaplayNameConverter;
    }
}
