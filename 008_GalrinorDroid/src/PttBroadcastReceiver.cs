/*
 * Turns push-to-talk key broadcasts from several device families into microphone start and release
 * actions. Each family sends its own press and release action strings, but every branch follows
 * the same pattern. A press with the microphone off either starts talking at once or, when
 * long-press mode is on, arms a delayed start. A release cancels any armed start and then reports
 * "MicReleased" if the microphone was on. The static cancellation source is shared by all branches
 * and by StartupOnPttAsync, and it marks whether a delayed start is pending.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using KeyEvent = Android.Views.KeyEvent;
using Plugin.XamarinUtil.Logging;
using Galrinor.Android.Handy;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Droid
{
    /// <summary>
    /// PTTブロードキャストレシーバー
    /// </summary>
    /// android.intent.action.PTT.down
    /// android.intent.action.PTT.up
    /// com.sonim.intent.action.PTT_KEY_DOWN
    /// com.sonim.intent.action.PTT_KEY_UP
    /// com.android.ptt.down
    /// com.android.ptt.up
    /// com.symbol.button.L2
    [BroadcastReceiver(Enabled = true, Exported = false)]
    [IntentFilter(new[]{
        "android.intent.action.PTT.down",
        "android.intent.action.PTT.up",
        "com.sonim.intent.action.PTT_KEY_DOWN",
        "com.sonim.intent.action.PTT_KEY_UP",
        "com.android.ptt.down",
        "com.android.ptt.up",
        "com.symbol.button.L2"
    })]

    public class PttBroadcastReceiver : BroadcastReceiver
    {
        // It is non-null only while a long-press delay is pending. It is set in OnReceive and
        // cleared in StartupOnPttAsync's finally block, so at most one delayed start runs at a
        // time.
        private static CancellationTokenSource _pttCancellationTokenSource;
        /// <summary>
        /// Android Broadcast Receiverインターフェースメソッドのオーバーライド
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="intent">Intent</param>
        public override void OnReceive(Context context, Intent intent)
        {
            // Broadcasts can arrive before a user agent exists; they are dropped rather than
            // touching a null agent.
            if (Global.UserAgent == null)
            {
                return;
            }
            EventLogger.LogTrace("iMESH", "PttBroadcastReceiver.OnReceive " + intent.Action);
            // The microphone state is read once here, so every branch below decides from the state
            // at the moment the broadcast arrived.
            bool currMicOn = Global.UserAgent.MicrophoneOn;

            //Sonim以外（TYPE1)
            if ("android.intent.action.PTT.down".Equals(intent.Action))
            {
                // The foreground check exists only for this generic action pair. The other
                // families are handled even while the app is in the foreground.
                if (MainActivity.IsApplicationInForeground())
                {
                    return;  //アプリ起動中は抑止
                }
                // KeyLocker is asked about Refresh-key down/up events, which every family shares
                // here, so a single ignore rule covers all PTT sources.
                if (KeyLocker.IsIgnore(Keycode.Refresh, KeyEventActions.Down))
                {
                    return; //KeyDownまたはKeyUpがSkip対象
                }
                if (!currMicOn)
                {
                    // In long-press mode the press does not start talking. Instead a delay of
                    // Settings.BroadcastLongPressTime milliseconds must elapse without a release
                    // broadcast cancelling it.
                    if (Settings.LongPressToTalk)
                    {
                        // Repeated press broadcasts during a held key would otherwise arm several
                        // timers.
                        if (_pttCancellationTokenSource != null)
                        {
                            // PTTキーの長押し操作を実行中であればここで終り
                            return;
                        }
                        // The source must be assigned before Task.Run, because StartupOnPttAsync
                        // reads its token and later disposes it.
                        _pttCancellationTokenSource = new CancellationTokenSource();
                        Task.Run(() =>
                        {
                            StartupOnPttAsync(Settings.BroadcastLongPressTime);
                        });

                        return;
                    }
                    EventLogger.LogTrace("iMESH", "MicPressed");
                    MainActivity.StartupOnPtt(null, true);
                }
            }
            // This is a separate if rather than an else-if, but the action strings differ, so at
            // most one branch matches a broadcast.
            if ("android.intent.action.PTT.up".Equals(intent.Action))
            {
                // Cancellation happens before the foreground and ignore checks, so releasing the
                // key always aborts a pending long-press start. Example: with a 500 ms delay, a
                // release at 300 ms cancels the timer and the microphone never starts.
                _pttCancellationTokenSource?.Cancel();

                if (MainActivity.IsApplicationInForeground())
                {
                    return; //アプリ起動中は抑止
                }
                if (KeyLocker.IsIgnore(Keycode.Refresh, KeyEventActions.Up))
                {
                    return; //KeyDownまたはKeyUpがSkip対象
                }
                // "MicReleased" is sent only if the microphone was on when this broadcast arrived.
                // A release with the microphone already off does nothing further.
                if (currMicOn)
                {
                    EventLogger.LogTrace("iMESH", "MicReleased");
                    KeyEventManager.GetInstance().Handle("MicReleased", "");
                }
            }
            //Sonim T91 PPT1
            if ("com.sonim.intent.action.PTT_KEY_DOWN".Equals(intent.Action))
            {
                // Unlike the generic pair above, this family is handled without checking whether
                // the app is in the foreground.
                if (KeyLocker.IsIgnore(Keycode.Refresh, KeyEventActions.Down))
                {
                    return; //KeyDownまたはKeyUpがSkip対象
                }
                if (!currMicOn)
                {
                    if (Settings.LongPressToTalk)
                    {
                        if (_pttCancellationTokenSource != null)
                        {
                            // PTTキーの長押し操作を実行中であればここで終り
                            return;
                        }
                        _pttCancellationTokenSource = new CancellationTokenSource();
                        Task.Run(() =>
                        {
                            StartupOnPttAsync(Settings.BroadcastLongPressTime);
                        });

                        return;
                    }
                    EventLogger.LogTrace("iMESH", "MicPressed");
                    MainActivity.StartupOnPtt(null, true);
                }
            }
            else if ("com.sonim.intent.action.PTT_KEY_UP".Equals(intent.Action))
            {
                // As in the generic release, any pending delayed start is cancelled before the
                // ignore check.
                _pttCancellationTokenSource?.Cancel();
                if (KeyLocker.IsIgnore(Keycode.Refresh, KeyEventActions.Up))
                {
                    return; //KeyDownまたはKeyUpがSkip対象
                }
                if (currMicOn)
                {
                    EventLogger.LogTrace("iMESH", "MicReleased");
                    KeyEventManager.GetInstance().Handle("MicReleased", "");
                }
            }
            //サーソック VC2000-BT
            if ("com.android.ptt.down".Equals(intent.Action))
            {
                // This press handling mirrors the earlier families: ignore check, microphone-off
                // test, then either an armed delay or an immediate start.
                if (KeyLocker.IsIgnore(Keycode.Refresh, KeyEventActions.Down))
                {
                    return; //KeyDownまたはKeyUpがSkip対象
                }
                if (!currMicOn)
                {
                    if (Settings.LongPressToTalk)
                    {
                        if (_pttCancellationTokenSource != null)
                        {
                            // PTTキーの長押し操作を実行中であればここで終り
                            return;
                        }
                        _pttCancellationTokenSource = new CancellationTokenSource();
                        Task.Run(() =>
                        {
                            StartupOnPttAsync(Settings.BroadcastLongPressTime);
                        });

                        return;
                    }
                    EventLogger.LogTrace("iMESH", "MicPressed");
                    MainActivity.StartupOnPtt(null, true);
                }
            }
            else if ("com.android.ptt.up".Equals(intent.Action))
            {
                _pttCancellationTokenSource?.Cancel();
                if (KeyLocker.IsIgnore(Keycode.Refresh, KeyEventActions.Up))
                {
                    return; //KeyDownまたはKeyUpがSkip対象
                }
                if (currMicOn)
                {
                    EventLogger.LogTrace("iMESH", "MicReleased");
                    KeyEventManager.GetInstance().Handle("MicReleased", "");
                }
            }
            // Zebraのフォースタッグ androidのデフォルト設定でPTT押下（長押し時も）で１回のみ取得
            if ("com.symbol.button.L2".Equals(intent.Action))
            {
                // This action carries the real key event as the ExtraKeyEvent parcelable. Its
                // Action, not the intent action, distinguishes press from release.
                KeyEvent e = (KeyEvent)intent.GetParcelableExtra(global::Android.Content.Intent.ExtraKeyEvent);
                // Only Down and Up are handled. Any other key action falls through and does
                // nothing.
                if (e.Action == KeyEventActions.Down)
                {
                    if (KeyLocker.IsIgnore(Keycode.Refresh, KeyEventActions.Down))
                    {
                        return; //KeyDownがSkip対象
                    }
                    if (!currMicOn)
                    {
                        if (Settings.LongPressToTalk)
                        {
                            if (_pttCancellationTokenSource != null)
                            {
                                // PTTキーの長押し操作を実行中であればここで終り
                                return;
                            }
                            _pttCancellationTokenSource = new CancellationTokenSource();
                            Task.Run(() =>
                            {
                                StartupOnPttAsync(Settings.BroadcastLongPressTime);
                            });

                            return;
                        }
                        EventLogger.LogTrace("iMESH", "MicPressed");
                        MainActivity.StartupOnPtt(null, true);
                    }

                }
                else if (e.Action == KeyEventActions.Up)
                {
                    // Releasing cancels a pending long-press start exactly as the other release
                    // branches do.
                    _pttCancellationTokenSource?.Cancel();
                    if (KeyLocker.IsIgnore(Keycode.Refresh, KeyEventActions.Up))
                    {
                        return; //KeyUpがSkip対象
                    }
                    if (currMicOn)
                    {
                        EventLogger.LogTrace("iMESH", "MicReleased");
                        KeyEventManager.GetInstance().Handle("MicReleased", "");
                    }
                }
            }
        }

        // This is async void, so the caller cannot observe completion. It handles its own
        // exceptions and always resets the shared source in finally.
        private async void StartupOnPttAsync(int millisecondsDelay)
        {
            try
            {
                // The delay ends early with TaskCanceledException when a release broadcast calls
                // Cancel. The start call below then never runs.
                await Task.Delay(millisecondsDelay, _pttCancellationTokenSource.Token);
                EventLogger.LogTrace("iMESH", "MicPressHold");
                // This is reached only if the key was held for the full delay, for example 500 ms
                // with no release in between.
                MainActivity.StartupOnPtt(null, true);
            }
            catch (TaskCanceledException)
            {
                // 外部からキャンセルを受けたことを検知した
            }
            catch (Exception e)
            {
                // Any failure other than cancellation is only written to the console. The finally
                // block still clears the source, so the next press can arm a new delay.
                Console.WriteLine("PttroadcastReceiver OnReceive error=" + e.Message);
            }
            finally
            {
                // Setting the source to null after disposal is what lets the next press pass the
                // non-null check in OnReceive and arm a fresh delay.
                _pttCancellationTokenSource.Dispose();
                _pttCancellationTokenSource = null;
            }
        }
    }
}
