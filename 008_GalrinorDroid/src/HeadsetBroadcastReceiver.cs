/*
 * Handles headset plug broadcasts. When any PTT type is configured, each plug event calls
 * PttHeadsetUtility.ReleaseUp, so plugging or unplugging a headset clears the pressed PTT state.
 */
using Android.App;
using Android.Content;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Droid
{
    /// <summary>
    /// ヘッドセットプラグブロードキャストレシーバー
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(
        new[] { global::Android.Content.Intent.ActionHeadsetPlug },
        Priority = 999
    )]
    public class HeadsetBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>コンポーネント名</summary>
        public string ComponentName => Class.Name;

        /// <summary>
        /// イベントハンドラ
        /// </summary>
        /// <param name="context">コンテキスト</param>
        /// <param name="intent">インテント</param>
        public override void OnReceive(Context context, Intent intent)
        {
            // Every received action is traced before the action check, including ones that do not
            // match.
            EventLogger.LogTrace("iMESH", "HeadsetBroadcastReceiver.OnReceive " + intent.Action);

            //プラグイベント
            if (Intent.ActionHeadsetPlug.Equals(intent.Action))
            {
                // With PttType NONE the event is only traced.
                if (Settings.PttType != PttHeadsetUtility.PttTypes.NONE)
                {
                    //プラグ検知時Pressing状態を解除
                    PttHeadsetUtility.ReleaseUp();
                }
            }
        }
    }
}
