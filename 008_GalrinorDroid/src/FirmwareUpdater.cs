/*
 * Drives an automatic firmware install through broadcasts and a countdown screen. GetInstance
 * creates one shared FirmwareUpdater, whose constructor starts an endless three-hour check
 * broadcast and, when system update is enabled, calls Start. Start runs FirmwareUpdate, a loop
 * that wakes every 30 seconds and walks a chain of gates: an update must have been reported
 * through SetHasUpdate, the configured hour window must fit, SetDownloadCompleted must have been
 * set, and the battery must be at least 30. Passing every gate opens FirmwareUpdaterActivity,
 * whose countdown ends by broadcasting the install action. Stop cancels the loop through the
 * static _cts, and the loop clears _cts when it exits.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Plugin.Galrinor.Models;
using Plugin.XamarinUtil.Logging;
using Galrinor.Android.Handy;
using Galrinor.Screens;
using Galrinor.Shared;
using Galrinor.Shared.Data.Local;
using Galrinor.Shared.MultiProfileSim;
using Galrinor.Shared.Resx;

namespace Galrinor.Droid;

public class FirmwareUpdater
{
    private static FirmwareUpdater _firmwareUpdater = null;
    private static DateTime _latestQueryTime = DateTime.MinValue;
    /// <summary>
    /// Time the gate chain last ran; once the first phase is over, ticks within 30 minutes of it
    /// are skipped.
    /// </summary>
    private static DateTime _latestStateTime;

    /// <summary>
    /// Null means nothing has been reported yet, which the loop handles differently from false.
    /// </summary>
    private static bool? _hasUpdate = null;        // 端末に転送された更新用ファーム有無
    private static bool _downloadCompleted = false;
    /// <summary>
    /// While true, the loop ignores the 30-minute spacing and FitInTime accepts any hour. It is
    /// cleared by Stop, a false report, low battery, showing the countdown, a zero setting, or more
    /// than 10 ticks with no report.
    /// </summary>
    private static bool _isInFirstProcess = true;
    /// <summary>
    /// Counts ticks with no report and nothing in this class resets it, so the first phase ends on
    /// the 11th such tick, about five and a half minutes after the loop starts.
    /// </summary>
    private static int _firstProcessCount = 0;

    private FirmwareUpdater()
    {
        // With the sub-profile active, the instance is returned with neither the polling task nor
        // the update loop running.
        if (DependencyService.Get<ISimManager>().IsMultiProfileSimSubProfileEnable)
        {
            return;
        }

        _ = Task.Run(async () =>
        {
            // Runs for the life of the process with no cancellation; a throwing broadcast retries
            // after 3 minutes instead of 3 hours.
            while (true)
            {
                // 定期ポーリング
                const int POLLING_INTERVAL = 1000 * 60 * 60 * 3;	// 3時間ごと
                const int DELAY_INTERVAL = 1000 * 60 * 3;	// エラー時の再試行間隔

                try
                {
                    // ブロードキャスト送信
                    SendBroadcast("com.redstone.cus.sendcheck");

                    // 次のポーリングまで待機
                    await Task.Delay(POLLING_INTERVAL);
                }
                catch
                {
                    // ポーリング間隔を空ける
                    await Task.Delay(DELAY_INTERVAL);
                }
            }
        });

        // システム更新が有効な場合
        if (Settings.SystemUpdateEnable != 0)
        {
            Start();
        }
    }

    public static FirmwareUpdater GetInstance()
    {
        // Created lazily, so the constructor's polling and Start happen at the first call.
        if (_firmwareUpdater == null)
        {
            _firmwareUpdater = new FirmwareUpdater();
        }

        return _firmwareUpdater;
    }

    public void SetHasUpdate(bool hasUpdate)
    {
        _hasUpdate = hasUpdate;
    }

    public void SetDownloadCompleted(bool downloadCompleted)
    {
        _downloadCompleted = downloadCompleted;
    }

    public void Start()
    {
        if (DependencyService.Get<ISimManager>().IsMultiProfileSimSubProfileEnable)
        {
            return;
        }

        // A live, uncancelled source means a loop is already running, so a second Start does
        // nothing.
        if (_cts != null)
        {
            if (!_cts.Token.IsCancellationRequested)
            {
                return;
            }
        }

        EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.Start");
        if (_cts != null)
        {
            // After Stop, the old loop may still be in its 30-second delay. Starting at once would
            // let that loop's final `_cts = null` erase the new loop's source, so this waits until
            // it has finished.
            if (_cts.Token.IsCancellationRequested)
            {
                _ = Task.Run(async () =>
                {
                    while (true)
                    {
                        if (_cts == null)
                        {
                            break;
                        }

                        await Task.Delay(1000);
                    }

                    FirmwareUpdate();
                });
                return;
            }
        }

        FirmwareUpdate();
    }

    public void Stop()
    {
        // Clearing the first phase here means a later Start runs with the 30-minute spacing and
        // the configured hour window.
        _isInFirstProcess = false;

        if (_cts == null)
        {
            return;
        }

        if (_cts.Token.IsCancellationRequested)
        {
            return;
        }

        EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.Stop");
        // The loop only sees this after its current 30-second delay ends, then breaks and sets
        // _cts to null.
        _cts.Cancel();
    }

    // 定期ポーリング用
    private static CancellationTokenSource _cts = null;

    private void FirmwareUpdate()
    {
        // Assigned before the task starts, so a Start right after this already sees a running
        // loop.
        _cts = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    await Task.Delay(1000 * 30);
                    _cts.Token.ThrowIfCancellationRequested();

                    DateTime now = DateTime.Now;
                    if (!_isInFirstProcess)
                    {
                        // Example: with the last run at 10:00, a tick at 10:20 (1,200,000 ms) is
                        // skipped, and a tick at 10:30 or later runs the gates.
                        if ((now - _latestStateTime).TotalMilliseconds < 1000 * 60 * 30)    // 30分
                        {
                            continue;
                        }
                    }

                    // Stamped before the gates, so a run where a gate blocks still counts toward
                    // the 30-minute spacing.
                    _latestStateTime = now;

                    if (_hasUpdate == null)
                    {
                        _firstProcessCount++;
                        if (_firstProcessCount > 10)
                        {
                            _isInFirstProcess = false;
                            EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.FirmwareUpdate スキップ:通知なし");
                        }
                        else
                        {
                            EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.FirmwareUpdate スキップ:初回の通知なし");
                        }
                    }
                    else if (_hasUpdate == false)
                    {
                        _isInFirstProcess = false;
                        EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.FirmwareUpdate スキップ:更新データなし");
                    }
                    else if (!FitInTime())
                    {
                        Console.WriteLine("SYSUPD FirmwareUpdater.FirmwareUpdate スキップ:指定時間外");
                        EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.FirmwareUpdate スキップ:指定時間外");
                    }
                    else if (_downloadCompleted == false)
                    {
                        EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.FirmwareUpdate スキップ:ダウンロード待ち");
                        // Asks for the download again on every gate run until
                        // SetDownloadCompleted(true) arrives, and this branch leaves the first
                        // phase on.
                        SendBroadcast("com.redstone.cus.senddownload");
                    }
                    else if (GetBatteryLevel() < 30)
                    {
                        _isInFirstProcess = false;
                        EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.FirmwareUpdate スキップ:バッテリー残量不足");
                    }
                    else
                    {
                        _isInFirstProcess = false;
                        EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.FirmwareUpdate カウントダウン表示");

                        // A null current activity makes the next lines throw; the catch-all below
                        // absorbs it and the loop tries again on a later tick.
                        Activity activity = Platform.CurrentActivity;
                        Intent intent = new Intent(activity, typeof(FirmwareUpdaterActivity));
                        activity.StartActivity(intent);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch
                {
                }
            }

            // Clearing the source marks the loop as finished, which releases a Start that is
            // waiting for it.
            _cts = null;
        });
    }

    /// <summary>
    /// 設定された時間帯かどうかを判定する。
    /// </summary>
    private bool FitInTime()
    {
        int enable = Settings.SystemUpdateEnable;
        int start = 0;
        int end = 0;

        // Setting 0 blocks updates even during the first phase, because the flag is cleared before
        // the first-phase shortcut is checked.
        if (enable == 0)
        {
            _isInFirstProcess = false;
        }

        if (_isInFirstProcess)
        {
            return true;
        }

        switch (enable)
        {
            // 使用不可
            case 0:
                return false;

            // 何時でも
            case 1:
                // Setting 1 allows any hour.
                return true;
            // 0時～4時
            case 2:
                // Values 2 to 7 pick four-hour windows starting at (value − 2) × 4 hours.
                start = 0;
                break;
            // 4時～8時
            case 3:
                start = 4;
                break;
            // 8時～12時
            case 4:
                start = 8;
                break;
            // 12時～16時
            case 5:
                start = 12;
                break;
            // 16時～20時
            case 6:
                start = 16;
                break;
            // 20時～0時
            case 7:
                start = 20;
                break;
            // Invalid
            default:
                return false;
        }

        // Example: setting 5 gives 12:00 up to but not including 16:00. Setting 7 gives end 24,
        // which AddHours turns into the next midnight, so that window runs from 20:00 to the end
        // of the day.
        end = start + 4;
        DateTime now = DateTime.Now;
        if (now >= DateTime.Today.AddHours(start))
        {
            if (now < DateTime.Today.AddHours(end))
            {
                return true;
            }
        }

        return false;
    }

    private int GetBatteryLevel()
    {
        IntentFilter intentFilter = new IntentFilter(Intent.ActionBatteryChanged);
        // Registering a null receiver for the sticky battery-changed broadcast returns its last
        // intent without subscribing.
        Intent intent = MainActivity.GetCurrent().RegisterReceiver(null, intentFilter);
        int level = intent.GetIntExtra("level", -1);

        // A missing level extra (-1) becomes 0, which fails the battery gate, and anything over
        // 100 is capped.
        if (level < 0)
        {
            level = 0;
            EventLogger.LogWarn("iMESH", $"AutoAppUpdater.GetBatteryLevel error. level:{level} replace to 0");
        }
        else if (level > 100)
        {
            level = 100;
            EventLogger.LogWarn("iMESH", $"AutoAppUpdater.GetBatteryLevel error. level:{level} replace to 100");
        }

        return level;
    }

    public static void SendBroadcast(string action)
    {
        Intent broadCastIntent = new Intent(action);
        // Sent as an implicit broadcast carrying only the action, through the current
        // MainActivity.
        MainActivity.GetCurrent().SendBroadcast(broadCastIntent);
        EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdater.SendBroadcast(" + action + ")");
    }
}

[Activity(Name = "jp.renvero.imesh.type.m.FirmwareUpdaterActivity",
	LaunchMode = LaunchMode.SingleInstance, Theme = "@style/Theme.Translucent", Exported = false)]
public class FirmwareUpdaterActivity : CountDownActivity
{
    protected override void OnCreate(Bundle savedInstanceState)
    {
        // A {0} format slot is appended to the localized message, and the message is set before
        // base.OnCreate runs.
        reqMessage = AppResources.CountDown_Message_Firmware + " ({0})";
        base.OnCreate(savedInstanceState);
    }

    protected override void ExecAfterCountDown()
    {
        try
        {
            EventLogger.LogDebug("iMESH", "SYSUPD FirmwareUpdaterActivity 更新実行");
            // The install is requested only here, after the countdown; failures are logged and not
            // rethrown.
            FirmwareUpdater.SendBroadcast("com.redstone.cus.sendinstall");
            Console.WriteLine("UpdateFirmware");
        }
        catch (Exception e)
        {
            EventLogger.LogError("iMESH", "SYSUPD FirmwareUpdaterActivity エラー", e);
        }
    }
}
