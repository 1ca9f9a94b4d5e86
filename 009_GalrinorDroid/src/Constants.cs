/*
 * Shared string and integer constants for the Android app: intent action names, notification
 * channel IDs, short key names and permission request codes. The class holds only compile-time
 * values, with no state or logic.
 */
namespace Galrinor.Droid
{
    public static class Constants
    {
        /// <summary>
        /// The start and stop actions differ only in their final segment, so a receiver must
        /// compare the full string to tell them apart.
        /// </summary>
        public const string ACTION_START_FOREGROUND_SERVICE = "com.example.app.action.START_FOREGROUND_SERVICE";
        public const string ACTION_STOP_FOREGROUND_SERVICE = "com.example.app.action.STOP_FOREGROUND_SERVICE";
        public const string FOREGROUND_SERVICE_NOTIFICATION_CHANNEL_ID = "com.example.app.FOREGROUND_SERVICE_NOTIFICATION_CHANNEL_ID";
        public const string FOREGROUND_SERVICE_NOTIFICATION_CHANNEL_ID_560 = "com.example.app.FOREGROUND_SERVICE_NOTIFICATION_CHANNEL_ID_560";
        public const string ACTION_MAIN_ACTIVITY = "Galrinor.action.MAIN_ACTIVITY";


        /// <summary>
        /// These key names are plain short strings, unlike the prefixed action and channel IDs
        /// above.
        /// </summary>
        public const string CHANNEL_ID_KEY = "channelId";
        public const string POST_ID_KEY = "postId";
        public const string START_UP_MODE_KEY = "starupmode";
        public const string START_UP_KEY_CODE = "starupkeycode";
        public const string START_UP_KEY_IS_DOWN = "starupkeyisdown";
        public const string INCOMMING_NO_KEY = "incommingNo";
        public const string PEER_MODE_KEY = "peerMode";
        public const string DELETE_NOTIFY_ACTION = "deleteNotification";

        public const string CHAT_NOTIFICATION_CHANNEL_ID = "ChatNotification";
        public const string CALL_NOTIFICATION_CHANNEL_ID = "CallNotification";



        /// <summary>
        /// The permission request codes run from 1 to 10 with no value repeated, so each code names
        /// exactly one request.
        /// </summary>
        public const int GPS_PERMISSION = 1;
        public const int RECORD_AUDIO_PERMISSION = 2;
        public const int CAMERA_PERMISSION = 3;
        public const int READ_EXTERNAL_STORAGE_PERMISSION = 4;
        public const int READ_PHONE_STATE_PERMISSION = 5;
        public const int BLUETOOTH_CONNECT_PERMISSION = 6;
        public const int REQUEST_MULTI_PERMISSIONS = 7;

        public const int NOTIFICATION_PERMISSION = 8;

        /// <summary>
        /// This value is distinct from REQUEST_MULTI_PERMISSIONS, which is 7, so the two codes
        /// never match each other.
        /// </summary>
        public const int MULTI_PERMISSION = 9;

        public const int GPS_BACKGROUND_PERMISSION = 10;
    }
}
