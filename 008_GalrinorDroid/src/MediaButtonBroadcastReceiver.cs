/*
 * Turns media button key events (hook, play and pause) into PTT actions, according to
 * Settings.PttType. In the two headset modes, each key-up toggles the shared IsPressing flag and
 * passes the new state to MainActivity.StartupOnPtt. In multimedia-button mode, key-down presses
 * and key-up releases. A key event that KeyLocker marks as ignored is dropped before any of this.
 * A 180-second wake lock is taken on the event that starts handling.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using KeyEvent = Android.Views.KeyEvent;
using Plugin.XamarinUtil.Logging;
using Galrinor.Android.Handy;
using Galrinor.Android.Handy.Services;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Droid
{
    /// <summary>
    /// メディアボタンブロードキャストレシーバー
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(
        new[] { global::Android.Content.Intent.ActionMediaButton },
        Priority = 2147483647
    )]
    public class MediaButtonBroadcastReceiver : BroadcastReceiver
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
            EventLogger.LogTrace("iMESH", "MediaButtonBroadcastReceiver.OnReceive " + intent.Action);

            //メディアボタンイベント
            if (global::Android.Content.Intent.ActionMediaButton.Equals(intent.Action))
            {
                // The key event comes from the standard ExtraKeyEvent parcelable and is cast
                // directly.
                KeyEvent e = (KeyEvent)intent.GetParcelableExtra(global::Android.Content.Intent.ExtraKeyEvent);
                //ワイヤードまたはBluetooth
                if (e.KeyCode == Keycode.Headsethook || e.KeyCode == Keycode.MediaPlay || e.KeyCode == Keycode.MediaPause)
                {
                    // KeyLocker is always asked about Headsethook, whichever of the three codes
                    // arrived, so play and pause share the hook's lock state.
                    if (KeyLocker.IsIgnore(Keycode.Headsethook, e.Action))
                    {
                        return; //KeyDownまたはKeyUpがSkip対象
                    }

                    //ワイヤード or Bluetooth
                    if (Settings.PttType == PttHeadsetUtility.PttTypes.HEADSET_BLUETOOTH || Settings.PttType == PttHeadsetUtility.PttTypes.HEADSET_CORDED)
                    {
                        // Key-down is ignored in the headset modes; one complete click, ending in
                        // up, makes one toggle.
                        if (e.Action == KeyEventActions.Up)
                        {
                            // 180 * 1000 = 180000 ms, that is 3 minutes.
                            WakeLockManager.GetWakeLock(180 * 1000);

                            //グループトークはPTTをトグルで制御するので、ダウンとアップを直前のステータスで判断
                            PttHeadsetUtility.IsPressing = !PttHeadsetUtility.IsPressing;
                            // The key code that actually arrived is passed on together with the
                            // toggled state.
                            MainActivity.StartupOnPtt(e.KeyCode, PttHeadsetUtility.IsPressing);
                        }
                    }
                    else if (Settings.PttType == PttHeadsetUtility.PttTypes.MULTIMEDIA_BUTTON)
                    {
                        if (e.Action == KeyEventActions.Down)
                        {
                            WakeLockManager.GetWakeLock(180 * 1000);
                        }

                        // Down gives true and up gives false; any other action value also counts
                        // as a release.
                        PttHeadsetUtility.IsPressing = e.Action == KeyEventActions.Down;
                        MainActivity.StartupOnPtt(e.KeyCode, e.Action == KeyEventActions.Down);
                    }
                }
            }
        }
    }
}
