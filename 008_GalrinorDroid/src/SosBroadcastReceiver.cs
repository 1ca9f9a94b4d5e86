/*
 * Handles the SOS action broadcast: when a user agent exists, it switches the emergency state
 * through EmergencyUtility.
 */
using Android.App;
using Android.Content;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;

namespace Galrinor.Droid
{
    /// <summary>
    /// SOSブロードキャストレシーバー
    /// </summary>
    /// com.android.action.SOS
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[]
    {
        "com.android.action.SOS"
    })]

    public class SosBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Android Broadcast Receiverインターフェースメソッドのオーバーライド
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="intent">Intent</param>
        public override void OnReceive(Context context, Intent intent)
        {
            // Without a user agent the broadcast is dropped before tracing.
            if (Global.UserAgent == null)
            {
                return;
            }

            EventLogger.LogTrace("iMESH", "SosBroadcastReceiver.OnReceive " + intent.Action);

            if ("com.android.action.SOS".Equals(intent.Action))
            {
                // Each broadcast calls Switch once, so two SOS broadcasts in a row call it twice.
                EmergencyUtility.GetEmergency().Switch();
            }
        }
    }
}
