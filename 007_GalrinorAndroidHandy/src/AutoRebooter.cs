/*
 * Runs a background loop that wakes every 30 seconds and, at most about every 20 minutes, checks
 * whether a reboot is due. A reboot is due when none has been done today and the time falls within
 * the hour before the configured hour on a matching weekday. When it is due, the loop launches
 * AutoRebooterActivity over the current activity to count down and reboot. Static fields hold the
 * single instance, the last check time and the cancellation source. The loop sets the source back
 * to null when it exits, and Start waits for that before starting again.
 */
using Android.Content;
using Plugin.XamarinUtil.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Android.Handy
{
    public class AutoRebooter
    {
        private static AutoRebooter _autoReboot = null;
        /// <summary>
        /// Time of the last check, or of the last Start. The loop compares against it to keep
        /// checks 20 minutes apart.
        /// </summary>
        private static DateTime _latestStateTime = new DateTime();

        /// <summary>
        /// Null when no loop runs, cancelled while a stopped loop has not yet exited, and otherwise
        /// the running loop's source.
        /// </summary>
        private static CancellationTokenSource _cts = null;
        private AutoRebooter()
        {
            // An hour of 0 or less means auto reboot is off, so the first GetInstance call starts
            // the loop only when an hour is set.
            if (Settings.AutoRebootHour > 0)
            {
                Start();
            }
        }
        public static AutoRebooter GetInstance()
        {
            if (_autoReboot == null)
            {
                _autoReboot = new AutoRebooter();
            }
            return _autoReboot;
        }

        public void Start()
        {
            // A live, uncancelled source means a loop is already running, so a second Start does
            // nothing.
            if (_cts != null)
            {
                if (!_cts.Token.IsCancellationRequested)
                {
                    return;
                }
            }

            EventLogger.LogDebug("iMESH", "SYSUPD AutoRebooter.Start");
            // Resetting the check time here delays the first check until 20 minutes after each
            // Start.
            _latestStateTime = DateTime.Now;
            //      実行してるかもしれないタスクが終わるまでひたすら待つ
            if (_cts != null)
            {
                if (_cts.Token.IsCancellationRequested)
                {
                    // After Stop, the old loop exits only when its 30-second delay ends. This task
                    // polls every second until that loop clears _cts, then starts a new loop.
                    Task.Run(async () =>
                    {
                        while (true)
                        {
                            if (_cts == null) break;
                            await Task.Delay(1000);
                        }
                        AutoRebootTask();
                    });
                    return;
                }
            }

            AutoRebootTask();
        }

        public void Stop()
        {
            if ((_cts == null) || (_cts.Token.IsCancellationRequested))
            {
                return;
            }

            EventLogger.LogDebug("iMESH", "SYSUPD AutoRebooter.Stop");
            _cts.Cancel();
        }

        private void AutoRebootTask()
        {

            _cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        await Task.Delay(1000 * 30);
                        // The delay takes no token, so cancellation is only noticed here, up to 30
                        // seconds after Stop.
                        _cts.Token.ThrowIfCancellationRequested();

                        var from = DateTime.Now;
                        if ((from - _latestStateTime).TotalMilliseconds < (20 * 60 * 1000))
                        {
                            continue;
                        }
                        // The check time moves on before the date and hour tests, so a skipped
                        // check also waits another 20 minutes. Example: after a Start at 01:00,
                        // checks run about 01:20, 01:40 and 02:00.
                        _latestStateTime = from;
                        // 前回実行時刻より本日用なら終了
                        if (from.Date <= Settings.AutoRebootTime.Date)
                        {
                            EventLogger.LogDebug("iMESH", "SYSUPD AutoRebooter スキップ:当日再起動済");
                            continue;
                        }
                        // 設定した指定時刻に1時間以内か確認する
                        if (!FitInTime())
                        {
                            EventLogger.LogDebug("iMESH", "SYSUPD AutoRebooter スキップ:指定時間外");
                            continue;
                        }

                        EventLogger.LogDebug("iMESH", $"SYSUPD AutoRebooter カウントダウン表示");
                        // CountDownDialogを表示する
                        var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                        var intent = new Intent(activity, typeof(AutoRebooterActivity));
                        activity.StartActivity(intent);
                    }
                    catch (OperationCanceledException)
                    {
                        // AutoRebooter.Stop
                        break;
                    }
                    catch { }
                }
                _cts = null;
            });
        }

        /// <summary>
        /// True when the current time lies between hour-1:00 inclusive and hour:00 exclusive today,
        /// and the weekday matches. The weekday setting uses 0 for every day and 1 to 7 for Sunday
        /// to Saturday, because DayOfWeek counts Sunday as 0. Example: hour 3 and weekday 2 match
        /// Mondays from 02:00 to 02:59.
        /// </summary>
        private bool FitInTime()
        {
            int dayOfWeek = Settings.AutoRebootDayOfWeek;
            int hour = Settings.AutoRebootHour;
            var from = DateTime.Today.AddHours(hour - 1);
            var to = DateTime.Today.AddHours(hour);
            var target = DateTime.Now;
            if (from <= target)
            {
                if (target < to)
                {
                    // 0は全曜日
                    if (dayOfWeek == 0)
                    {
                        return true;
                    }
                    else if (dayOfWeek == (int)target.DayOfWeek + 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
