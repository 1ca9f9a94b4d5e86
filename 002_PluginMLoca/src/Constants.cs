namespace Plugin.MLoca
{
    public static class Constants
    {
        /// <summary>
        /// Business state of the mobile. Button states are 1 and up; Unknown is the -1 the API
        /// client answers when there is no mobile.
        /// </summary>
        public enum BizState
        {
            Unknown = -1,
        }
    }
}
