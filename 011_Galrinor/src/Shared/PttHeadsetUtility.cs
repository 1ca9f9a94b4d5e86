/*
 * Turns raw PTT key actions into press and release according to Settings.PttType, and keeps a
 * pressed flag that drives a repeating hold loop. GetPttKeyAction filters repeated actions and,
 * for General and Headset, makes each key-up a toggle. Setting IsPressing true starts
 * HoldingPttStartAsync, which raises PttPressHold on the UI dispatcher about every 300 ms until
 * IsPressing goes false and cancels it. The singleton exists only to subscribe to
 * Global.TalkingEnd, and IsPressing touches it so the subscription is made before the flag is
 * first used.
 */
using Microsoft.Maui.Controls;
using Galrinor.Shared.Data.Local;
using System;

namespace Galrinor.Shared
{
    public class PttHeadsetUtility
    {
        public enum KeyActions
        {
            Ignore,
            Down,
            Up
        }

        public enum PttTypes
        {
            Off,
            Headset, //ヘッドセットモード
            Legacy,  //旧式キーモード
            General,  //一般キーモード
            BluetoothNormal,
            HeadsetImon,
            // The names the Android head uses.
            None = Off,
            NONE = Off,
            HandyPtt = Legacy,
            MULTIMEDIA_BUTTON = General,
            HEADSET_CORDED = Headset,
            HEADSET_BLUETOOTH = BluetoothNormal,
            HandyBT = BluetoothNormal,
            HandySP = HeadsetImon,
        }

        public enum KeyUpChatteringModes
        {
            Off  = 0,
            Low  = 100,
            Middle = 200,
            High = 300,
            VeryHigh = 500,
            Test = 1000,
        }

        public enum ChatteringModes
        {
            Off  = 0,
            Low  = 50,
            Middle = 100,
            High = 150
        }

        public static event EventHandler PttPressHold;
        public static event EventHandler PttReleaseUp;
        static PttHeadsetUtility _instance;

        /// <summary>
        /// This subscription is never removed, so the singleton receives TalkingEnd for the life of
        /// the process.
        /// </summary>
        private PttHeadsetUtility() {
            Global.TalkingEnd += OnTalkingEnd;
        }
        private static PttHeadsetUtility GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PttHeadsetUtility();
            }

            return _instance;
        }


        static System.Threading.CancellationTokenSource _holdingPttCts;
        static KeyActions latestAction;
        static bool _isPressing;
        public static bool IsPressing
        {
            get
            {
                var unused = GetInstance();
                return _isPressing;
            }
            set
            {
                var unused = GetInstance();
                if (_isPressing != value)
                {
                    _isPressing = value;
                }

                // This block runs even when the value is unchanged. A running loop is kept, and a
                // new one starts only when none exists or the last one was cancelled, so setting
                // true twice starts one loop.
                if(_isPressing)
                {
                    if(_holdingPttCts == null || _holdingPttCts.Token.IsCancellationRequested)
                    {
                        _holdingPttCts = new System.Threading.CancellationTokenSource();
                        HoldingPttStartAsync(_holdingPttCts);
                    }
                }
                else
                {
                    if (_holdingPttCts != null && _holdingPttCts.Token.CanBeCanceled)
                    {
                        _holdingPttCts.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// For General or Headset: an Up while not pressed sets pressed and returns Down, and the
        /// next Up clears it and returns Up. A Down is ignored unless it is a repeat while pressed.
        /// Legacy sets IsPressing from Down or Up and returns the action unchanged; other types
        /// only get the repeat filter.
        /// </summary>
        public static KeyActions GetPttKeyAction(KeyActions action, int repeatCount)
        {
            try
            {
                if (Settings.PttType != PttTypes.Off)
                {
                    // A repeat of the same action as the previous call is ignored. latestAction is
                    // updated in finally, so ignored calls still count as the previous action.
                    if (repeatCount > 0 && latestAction == action) return KeyActions.Ignore;
                }

                if (Settings.PttType == PttTypes.Legacy)
                {
                    IsPressing = (action == KeyActions.Down);
                }
                else if (Settings.PttType == PttTypes.General || Settings.PttType == PttTypes.Headset)
                {
                    if (action == KeyActions.Up)
                    {
                        IsPressing = !IsPressing; // Toggle

                        if (IsPressing)
                        {
                            // Keydown
                            return KeyActions.Down;
                        }
                        // Keyup
                        return KeyActions.Up;
                    }
                    else if (action == KeyActions.Down)
                    {
                        if (repeatCount == 0 || IsPressing == false)
                        {
                            return KeyActions.Ignore;
                        }
                    }
                }

                return action;
            }
            finally
            {
                latestAction = action;
            }
        }

        /// <summary>
        /// Raises PttReleaseUp directly. If a hold loop was running, clearing IsPressing cancels
        /// it, and the loop also dispatches PttReleaseUp.
        /// </summary>
        public static void ReleaseUp()
        {
            if (IsPressing) IsPressing = false;
            PttReleaseUp?.Invoke(GetInstance(), new EventArgs());
        }

        /// <summary>
        /// This is async void, so nothing waits on it or sees its exceptions. Each cycle polls
        /// cancellation every 10 ms for 300 ms, so a release is noticed within about 10 ms.
        /// </summary>
        private static async void HoldingPttStartAsync(System.Threading.CancellationTokenSource cts)
        {
            try
            {
                DateTime startTime = DateTime.Now;
                while (true)
                {
                    startTime = DateTime.Now;
                    while ((DateTime.Now - startTime).TotalMilliseconds < 300)
                    {
                        await System.Threading.Tasks.Task.Delay(10);
                        cts.Token.ThrowIfCancellationRequested();
                    }

                    // In Headset mode, a missing user agent or a microphone that is off ends the
                    // loop. PttReleaseUp is raised here on the loop's thread, and break exits
                    // without the cancellation path, so it is not raised a second time.
                    if (Settings.PttType == PttTypes.Headset && (Global.UserAgent == null || !Global.UserAgent.MicrophoneOn))
                    {
                        if (IsPressing) IsPressing = false;

                        PttReleaseUp?.Invoke(GetInstance(), new EventArgs());
                        break;
                    }

                    Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                    {
                        PttPressHold?.Invoke(GetInstance(), new EventArgs());
                    });

                }

            }
            catch (OperationCanceledException)
            {
                // Cancellation, caused by IsPressing going false, reports the release on the UI
                // dispatcher.
                Microsoft.Maui.Controls.Application.Current.Dispatcher.Dispatch(() =>
                {
                    PttReleaseUp?.Invoke(GetInstance(), new EventArgs());
                });
            }
            catch(Exception)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", "PttPressStatus.HoldingPttStartAsync() Failed.");
            }
        }

        /// <summary>
        /// Only Headset and Legacy are released when a talk ends, so a General toggle stays pressed
        /// across the end of a talk.
        /// </summary>
        void OnTalkingEnd(object sender, Plugin.Galrinor.TalkEndEventArgs e)
        {
            if (Settings.PttType == PttTypes.Headset || Settings.PttType == PttTypes.Legacy)
            {
                if (IsPressing) IsPressing = false;
            }
        }

        /// <summary>
        /// Uses the same type rule as OnTalkingEnd, for callers whose call attempt failed.
        /// </summary>
        public static void ReleaseOnCallingFailure()
        {
            if (Settings.PttType == PttTypes.Headset || Settings.PttType == PttTypes.Legacy)
            {
                if (IsPressing) IsPressing = false;
            }
        }

    }
}
