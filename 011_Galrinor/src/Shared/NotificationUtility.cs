/*
 * Tracks which call peer and which chat channel currently have a notification shown, and turns
 * those notifications off through platform services from DependencyService when a matching peer or
 * channel is passed in. Callers record what is shown with SetCallNotification and
 * SetChatNotification; OffMatchNotification then turns off each one that matches. Recorded values
 * are never cleared here, so they keep matching after the notification is turned off.
 */
using Microsoft.Maui.Controls;
using Plugin.Galrinor.Models;

namespace Galrinor.Shared
{
    public static class NotificationUtility
    {
        private static Peer _displayingCallNotification;
        private static string _displayingChatNotification;

        public static void SetCallNotification(Peer peer)
        {
            _displayingCallNotification = peer;
        }

        public static void SetChatNotification(string channelId)
        {
            _displayingChatNotification = channelId;
        }

        public static void OffMatchNotification(Peer peer, string channelId)
        {
            if (_displayingCallNotification != null && IsMatchCallNotification(peer))
            {
                DependencyService.Get<ICallNotificationService>().Off();
            }

            if (_displayingChatNotification != null && IsMatchChatNotification(channelId))
            {
                DependencyService.Get<IChatNotificationService>().Off();
            }
        }

        /// <summary>
        /// A peer matches when both No and Mode are equal. It also matches when the shown
        /// notification is PersonFake and the peer is GroupFake with the same No; the reverse
        /// pairing does not match.
        /// </summary>
        private static bool IsMatchCallNotification(Peer peer)
        {
            if (peer == null) return false;

            if (_displayingCallNotification.No == peer.No && _displayingCallNotification.Mode == peer.Mode)
            {
                //完全一致
                return true;
            }
            else if (_displayingCallNotification.No == peer.No &&
                _displayingCallNotification.Mode == TsuuwaModes.PersonFake &&
                peer.Mode == TsuuwaModes.GroupFake)
            {
                //疑似一致
                return true;
            }

            return false;
        }

        private static bool IsMatchChatNotification(string channelId)
        {
            // A null or empty channelId matches any recorded chat notification, so passing none
            // turns it off unconditionally.
            if (string.IsNullOrEmpty(channelId)) return true;

            if (_displayingChatNotification == channelId)
            {
                return true;
            }
            return false;
        }
    }

    public class PermissionRequestResult
    {
        public PermissionRequestResult(bool result)
        {
            Result = result;
        }

        public bool Result { get; set; }
    }
}
