/*
 * Holds the two display-name converters, fixed at construction, plus a settable app data folder
 * and default profile image. The start and stop message types carry no data at all.
 */
using System;

namespace Plugin.Chat
{
    public class ChatServiceStartMessage
    {
    }

    public class ChatServiceStopMessage
    {
    }

    public class ChatSettings
    {
        public ChatSettings(
            IChannelDiaplayNameConverter channelDiaplayNameConverter, IUserDiaplayNameConverter userDiaplayNameConverter)
        {
            this.ChannelDiaplayNameConverter = channelDiaplayNameConverter;
            this.UserDiaplayNameConverter = userDiaplayNameConverter;
        }

        public IChannelDiaplayNameConverter ChannelDiaplayNameConverter { get; private set; }

        public IUserDiaplayNameConverter UserDiaplayNameConverter { get; private set; }

        public string AppDataDir { get; set; }

        public Uri DefaultProfileImage { get; set; }
    }
}
