/*
 * Display helpers for views: formatting an agent's name for the current layout, and matching a
 * talk room's call mode against a call's mode.
 */
using Plugin.Galrinor.Models;
using System;

namespace Galrinor.Shared
{
    public class ViewUtils
    {
        public static string GetUserDisplayName(UserAgent userAgent, bool forceRemoveCd = false)
        {
            // In handy layouts the name is kept as is unless forceRemoveCd is true. Otherwise the
            // "[Cd]" tag is removed, so "Desk[12]" with Cd 12 becomes "Desk".
            var name = (ViewSettings.IsHandyViewLayout && !forceRemoveCd) ? userAgent.DisplayName : userAgent.DisplayName.Replace("[" + userAgent.Cd + "]", "");

            return name;
        }

        public static bool CompareTalkRoomPeer(TsuuwaModes talkRoomPeer,TsuuwaModes calledPeer)
        {
            if (talkRoomPeer == calledPeer)
            {
                return true;
            }
            else
            {
                // HHTからの通話場合旧モードが5(双方向)のトークルームがありうるため
                if (talkRoomPeer == TsuuwaModes.T_DIRECT_THREE && calledPeer == TsuuwaModes.DIRECT)
                {
                    // A T_DIRECT_THREE room also accepts a DIRECT call, but a DIRECT room does not
                    // accept a T_DIRECT_THREE call.
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
