/*
 * Follows Bluetooth link and SCO audio broadcasts and feeds them into the user agent and the
 * headset PTT state. When SCO audio reports state 0, it marks the ACL link as connected, but only
 * if the user agent reports a Bluetooth SCO headset. In the two headset PTT modes it then toggles
 * a mic press or release. ACL connect and disconnect update the user agent's link flag and, in
 * those same modes, call PttHeadsetUtility.ReleaseUp. Every PTT path is skipped while
 * Global.BTSppConnector exists and is connected. The three action blocks are separate ifs, but
 * only one action can match a given intent.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Droid
{
    /// <summary>
    /// Bluetoothブロードキャストレシーバー
    /// </summary>
    /// android.media.SCO_AUDIO_STATE_CHANGED
    /// android.bluetooth.device.action.ACL_CONNECTED
    /// android.bluetooth.device.action.ACL_DISCONNECTED
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[]{
        "android.media.SCO_AUDIO_STATE_CHANGED",
        "android.bluetooth.device.action.ACL_CONNECTED",
        "android.bluetooth.device.action.ACL_DISCONNECTED",
    })]
    public class BluetoothReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Android Broadcast Receiverインターフェースメソッドのオーバーライド
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="intent">Intent</param>
        public override void OnReceive(Context context, Intent intent)
        {
            // android.media.SCO_AUDIO_STATE_CHANGED
            if ("android.media.SCO_AUDIO_STATE_CHANGED".Equals(intent.Action))
            {
                // A missing extra defaults to ScoState.Disconnected.
                int extraState = intent.GetIntExtra("android.media.extra.SCO_AUDIO_STATE", (int)global::Android.Media.ScoState.Disconnected);
                // Only state 0 with a live user agent goes on; every other SCO state is ignored
                // here.
                if (extraState == 0 && Global.UserAgent != null)
                {
                    if (Global.UserAgent.GetHeadsetHasBluetoothSco())
                    {
                        // The ACL flag is set from an SCO event too, not only from ACL_CONNECTED.
                        Global.UserAgent.SetBluetoothAclConnected(true);
                        if (Settings.PttType == PttHeadsetUtility.PttTypes.HEADSET_BLUETOOTH || Settings.PttType == PttHeadsetUtility.PttTypes.HEADSET_CORDED)
                        {
                            // A connected SPP connector takes priority, so the SCO toggle only
                            // runs without one.
                            if (Global.BTSppConnector == null || Global.BTSppConnector.Connected == false)
                            {
                                // Each qualifying event flips the shared IsPressing flag. The
                                // first sends MicPressed, the next MicReleased, and so on, so one
                                // event that is missed or repeated swaps press and release from
                                // then on.
                                PttHeadsetUtility.IsPressing = !PttHeadsetUtility.IsPressing;
                                if (PttHeadsetUtility.IsPressing)
                                {
                                    KeyEventManager.GetInstance().Handle("MicPressed", "");
                                }
                                else
                                {
                                    KeyEventManager.GetInstance().Handle("MicReleased", "");
                                }
                            }
                        }
                    }
                }
            }
            // android.bluetooth.device.action.ACL_CONNECTED
            if ("android.bluetooth.device.action.ACL_CONNECTED".Equals(intent.Action))
            {
                // A null user agent only skips the flag update; the PTT release below still runs.
                if (Global.UserAgent != null)
                {
                    Global.UserAgent.SetBluetoothAclConnected(true);
                }

                if (Settings.PttType == PttHeadsetUtility.PttTypes.HEADSET_BLUETOOTH || Settings.PttType == PttHeadsetUtility.PttTypes.HEADSET_CORDED)
                {
                    if (Global.BTSppConnector == null || Global.BTSppConnector.Connected == false)
                    {
                        // Any link change in a headset PTT mode with no connected SPP connector
                        // clears the pressed state through ReleaseUp.
                        PttHeadsetUtility.ReleaseUp();
                    }
                }
            }
            // android.bluetooth.device.action.ACL_DISCONNECTED
            if ("android.bluetooth.device.action.ACL_DISCONNECTED".Equals(intent.Action))
            {
                if (Global.UserAgent != null)
                {
                    // Clears the ACL flag; the same null guard as in the connect branch applies.
                    Global.UserAgent.SetBluetoothAclConnected(false);
                }

                if (Settings.PttType == PttHeadsetUtility.PttTypes.HEADSET_BLUETOOTH || Settings.PttType == PttHeadsetUtility.PttTypes.HEADSET_CORDED)
                {
                    if (Global.BTSppConnector == null || Global.BTSppConnector.Connected == false)
                    {
                        // Same release rule as on connect, so a lost link cannot leave PTT held
                        // through this path.
                        PttHeadsetUtility.ReleaseUp();
                    }
                }
            }
        }
    }
}
