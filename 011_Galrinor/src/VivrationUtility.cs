/*
 * Plays vibration and notification-sound patterns through one shared instance whose state lives in
 * static fields. A pattern is an array of milliseconds walked in order: each nonzero entry is
 * awaited as a delay, and entries at odd indices also trigger a vibration of that length,
 * dispatched to the UI thread. StartOnce plays a pattern a single time without sound. Start
 * repeats it for a number of minutes on a background task tied to a shared cancellation token, and
 * Stop cancels that token. When a run is already active, Start stops it and retries itself every
 * 100 ms until the running task's finally block clears the token.
 */
using Microsoft.Maui.Controls;
using Galrinor;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Plugin.Galrinor;
using Microsoft.Maui.Devices;
using System.Threading.Tasks;
using System;

namespace Galrinor
{
    /// <summary>
    /// バイブレーションのヘルパークラス
    /// </summary>
    public class VivrationUtility
    {
        /// <summary>
        /// SingletonPattern Object
        /// </summary>
        private static VivrationUtility _vivrationUtility;

        /// <summary>
        /// Non-null only while a Start run is active. Start creates it, the worker's finally block
        /// sets it back to null, and Stop only cancels it. Start treats non-null as "busy".
        /// </summary>
        private static System.Threading.CancellationTokenSource _token;

        /// <summary>
        /// Fetched lazily in Start and cleared to null when each run ends, so every run gets the
        /// player again from DependencyService.
        /// </summary>
        private static ISignalPlayer _signalPlayer;

        /// <summary>
        /// Singleton Coonstructor
        /// カスタムコンストラクタのため、コンストラクタは明示的に定義する
        /// </summary>
        private VivrationUtility() { }

        /// <summary>
        /// Singleton ポインタ取得
        /// </summary>
        public static VivrationUtility GetVivrator()
        {
            // Lazy creation with no locking, so two threads calling at once could each create an
            // instance.
            if (_vivrationUtility == null)
            {
                _vivrationUtility = new VivrationUtility();
            }

            return _vivrationUtility;
        }

        /// <summary>
        /// パターン１回再生
        /// </summary>
        public void StartOnce(
            int[] pattern)
        {
            // An empty pattern returns at once. A null pattern throws here, on the caller's
            // thread.
            if (pattern.Length == 0)
                return;

            // Runs without a token, so Stop does not end it early. Stop's Vibration.Cancel only
            // cuts short a vibration already running.
            Task.Run(async () =>
            {
                try
                {
                    // Example with Type2 {100, 500, 2900}: wait 100 ms, vibrate 500 ms while
                    // waiting 500 ms, then wait 2900 ms, for 3500 ms in all.
                    for (var index = 0; index < pattern.Length; index++)
                    {
                        var step = pattern[index];

                        // ステップが０なら何もしない
                        if (step == 0)
                            continue;

                        // 奇数以外なら処理をしない
                        if (index != 0 && index % 2 != 0)
                        {
                            // Vibration is started on the UI thread. Failures are swallowed so
                            // that the timing loop keeps going.
                            Application.Current.Dispatcher.Dispatch(
                               () =>
                               {
                                   try
                                   {
                                       Vibration.Vibrate(step);
                                   }
                                   catch
                                   {
                                       // なにもしない
                                   }
                               });
                        }

                        // Every nonzero step is awaited, including vibrating steps, so a vibration
                        // and the delay after it overlap rather than add up.
                        await Task.Delay(step);
                    }
                }
                catch
                {
                    // なにもしない
                }
            });
        }

        /// <summary>
        /// パターン繰り返し
        /// </summary>
        public void Start(
            int[] pattern,
            int length,
            int retryCount = 0)
        {
            // retryCount starts at 0 and grows by one per delayed retry. The call with retryCount
            // 31 logs the error and gives up, after roughly 3 seconds of 100 ms retries.
            if (retryCount > 30)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogError(
                        "iMESH",
                        "VivrationUtility.Start() Retry Failed.",
                        new Exception(
                            "通知リトライの上限回数を超えたため終了します。"),
                        false);
                return;
            }

            // 設定が無い場合は止める
            var vivlationEnable = Settings.NotificationMissedCallVivlationEnable;
            // Playback is refused only when both vibration and sound are off. Each setting is
            // captured here and then used by the worker for the whole run.
            var soundEnable = Settings.NotificationMissedCallSoundEnable;
            if (!vivlationEnable && !soundEnable)
            {
                return;
            }

            // length is in minutes. Zero means do nothing, and a negative value means repeat until
            // stopped.
            if (length == 0)
                return;

            if (pattern.Length == 0)
                return;

            // A run is still active. Stop only requests cancellation, and the worker clears _token
            // at its next step check, which can be a whole step later (up to 2900 ms with Type2).
            // This call therefore keeps retrying every 100 ms until the token is gone.
            if (_token != null)
            {
                try
                {
                    this.Stop();
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogError(
                        "iMESH",
                        "VivrationUtility.Stop() Failed.",
                        ex,
                        false);
                }

                // The retry happens on a thread-pool task, so Start returns before the new run
                // begins.
                Task.Run(async () =>
                {
                    // キャンセルされるタイミングを待つ
                    await Task.Delay(100);
                    try
                    {
                        this.Start(pattern, length, retryCount + 1);
                    }
                    catch (Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError(
                            "iMESH",
                            "VivrationUtility.Start() Failed.",
                            ex,
                            false);
                    }
                });

                return;
            }

            // The player is resolved here rather than in the constructor because the worker's
            // finally block sets it back to null.
            if (_signalPlayer == null)
            {
                _signalPlayer = DependencyService.Get<ISignalPlayer>();
            }

            // 緊急呼び出し時はアンロードしない
            if (_signalPlayer.CurrentPlaying == PlayMode.Emergency)
                return;

            // UnLoad runs before every new Load. If it throws, the same 100 ms retry path below is
            // used, and those retries count toward the 30-retry limit.
            var isSucceeded = true;
            try
            {
                // 前回のインスタンスが残ってしまう場合があるのでStartする前にUnLoad
                _signalPlayer.UnLoad();
            }
            catch (Exception ex)
            {
                isSucceeded = false;
                Plugin.XamarinUtil.Logging.EventLogger.LogError(
                                "iMESH",
                                "_signalPlayer.UnLoad() Failed.",
                                ex,
                                false);
            }

            if (!isSucceeded)
            {
                Task.Run(async () =>
                {
                    // キャンセルされるタイミングを待つ
                    await Task.Delay(100);
                    try
                    {
                        this.Start(pattern, length, retryCount + 1);
                    }
                    catch (Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogError(
                            "iMESH",
                            "VivrationUtility.Start() Failed.",
                            ex,
                            false);
                    }
                });

                return;
            }

            // The token is created before the task starts, so a Start or Stop that follows
            // immediately already sees the run as active.
            _token = new System.Threading.CancellationTokenSource();
            Task.Run(async () =>
            {
                // 分を振動ミリ秒に変換
                // マイナスの場合は繰り返し
                int lengthms = length * 60 * 1000;
                // The time limit is checked against wall-clock time, measured from when the worker
                // starts rather than from when Start was called.
                var startTime = DateTime.Now;
                bool canceled = false;
                try
                {
                    // The sound is loaded once per run. Each vibrating step then calls Play again.
                    if (soundEnable)
                    {
                        _signalPlayer.Load(SignalType.Sig02, null);
                    }

                    // Leaves the loop on cancellation or on an emergency (through canceled), or
                    // when lengthms has passed (through the break after the inner loop).
                    while (!canceled)
                    {
                        for (var index = 0; index < pattern.Length; index++)
                        {
                            var step = pattern[index];

                            try
                            {
                                _token.Token.ThrowIfCancellationRequested();
                            }
                            catch
                            {
                                canceled = true;
                                break;
                            }

                            // Emergency playback takes priority: the run ends and the finally
                            // block leaves the player loaded.
                            if (_signalPlayer.CurrentPlaying == PlayMode.Emergency)
                            {
                                canceled = true;
                                break;
                            }

                            // 指定の時間が過ぎていたらやめる
                            if (lengthms > 0 && (DateTime.Now - startTime).TotalMilliseconds > lengthms)
                            {
                                // Leaves only the inner loop. The same check after the loop then
                                // ends the outer loop.
                                break;
                            }

                            // ステップが０なら何もしない
                            if (step == 0)
                                continue;

                            // 奇数以外なら遅延
                            if (index != 0 && index % 2 != 0)
                            {
                                // While the user is not Free, vibration and sound are skipped but
                                // the delays still run, so the pattern keeps its timing. Example
                                // with Type1 {100,100,100,100,1400}: vibrations at indices 1 and
                                // 3, and each cycle takes 1800 ms either way.
                                if (global::Galrinor.Shared.Global.UserAgent.TalkStatus == GalrinorTalkStatus.Free)
                                {
                                    Application.Current.Dispatcher.Dispatch(
                                        () =>
                                        {
                                            try
                                            {
                                                if (vivlationEnable)
                                                    Vibration.Vibrate(step);
                                            }
                                            catch
                                            {
                                                // なにもしない
                                            }

                                            try
                                            {
                                                if (soundEnable)
                                                    _signalPlayer.Play();
                                            }
                                            catch
                                            {
                                                // なにもしない
                                            }
                                        });
                                }
                            }

                            // Timing comes only from these delays. With Type5 {75,75,700}, one
                            // cycle takes 850 ms, so a 1-minute run repeats the cycle about 70
                            // times before the limit check passes.
                            await Task.Delay(step);
                        }

                        // 指定の時間が過ぎていたらやめる
                        if (lengthms > 0 && (DateTime.Now - startTime).TotalMilliseconds > lengthms)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // Token初期化
                    _token = null;

                    // サウンド停止
                    if (_signalPlayer.CurrentPlaying != PlayMode.Emergency)
                    {
                        // Unloading is skipped during emergency playback so that the emergency
                        // sound is not torn down. An exception thrown here would leave
                        // _signalPlayer set.
                        _signalPlayer.UnLoad();
                    }

                    // Clearing the token and the player together lets the next Start begin fresh.
                    // A retry loop waiting on _token proceeds once this block has run.
                    _signalPlayer = null;
                }
            });
        }

        /// <summary>
        /// パターン再生停止
        /// </summary>
        public void Stop()
        {
            if (_token != null)
            {
                // Only signals the worker, which stops at its next step check. _token stays
                // non-null until the worker's finally block runs.
                _token.Cancel();

                // Cuts short a vibration already in progress on the UI thread. With no active run,
                // Stop does nothing at all.
                Application.Current.Dispatcher.Dispatch(
                    () =>
                    {
                        try
                        {
                            Vibration.Cancel();
                        }
                        catch
                        {
                            // なにもしない
                        }
                    });
            }
        }

        /// <summary>
        /// Pattern arrays in milliseconds. Even indices are pauses and odd indices are vibration
        /// lengths. Each index is also awaited, so the sum of the entries is one cycle's duration.
        /// </summary>
        public static class Pattern
        {

            /// <summary>
            /// ベェリリリィィィ―――- 
            /// </summary>
            public static readonly int[] Type1 = new int[] {
            100, 100,
            100, 100,
            1400 };

            /// <summary>
            /// ベェリリリリィィィィーーーー- 
            /// </summary>
            public static readonly int[] Type2 = new int[] {
            100, 500,
            2900 };

            /// <summary>
            /// ブルブルブルブ―――--
            /// </summary>
            public static readonly int[] Type3 = new int[] {
            75, 75,
            75, 75,
            700 };

            /// <summary>
            /// ベェリリリリィィィィーーーー- 
            /// 間隔狭く繰り返す
            /// </summary>
            public static readonly int[] Type4 = new int[] {
            100, 300,
            600 };

            /// <summary>
            /// ブルブルブゥー---- 
            /// 間隔狭く繰り返す
            /// </summary>
            public static readonly int[] Type5 = new int[] {
            75, 75,
            700 };
        }
    }
}
