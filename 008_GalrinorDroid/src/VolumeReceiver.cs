/*
 * On volume-change broadcasts in exclusive device-owner mode, sets the ringer mode back to Normal
 * whenever it is in Vibrate or Silent. Outside that mode the broadcast is ignored.
 */
using Android.App;
using Android.Content;
using Android.Media;
using Galrinor.Shared.Data.Local;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Droid
{
    /// <summary>
    /// ボリュームキーブロードキャストレシーバー
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[] {
        "android.media.VOLUME_CHANGED_ACTION"           //ボリュームアクションKeyEvent
    })]
    public class VolumeReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Android Broadcast Receiverインターフェースメソッドのオーバーライド
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="intent">Intent</param>
        public override void OnReceive(Context context, Intent intent)
        {
            if ("android.media.VOLUME_CHANGED_ACTION".Equals(intent.Action))
            {
                if (Settings.ExclusiveMode && Settings.DeviceOwner)
                {
                    try
                    {
                        var manager = (AudioManager)context.GetSystemService(global::Android.Content.Context.AudioService);

                        // Normal mode is left alone, so a plain volume change writes nothing; any
                        // failure in getting the service or setting the mode is swallowed.
                        if (manager.RingerMode == RingerMode.Vibrate || manager.RingerMode == RingerMode.Silent)
                        {
                            manager.RingerMode = RingerMode.Normal;
                        }
                    }
                    catch
                    {
                        //何もしない
                    }
                }
            }
        }
    }
}
