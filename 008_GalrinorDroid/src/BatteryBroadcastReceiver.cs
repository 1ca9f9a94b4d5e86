/*
 * Turns battery-changed broadcasts into BatteryInfoEvent records, drops repeats, and publishes
 * what is left. OnReceive gets a BatteryManager once and keeps it, then calls baInfo. baInfo reads
 * the intent extras and the BatteryManager properties, and uses batteryHealth, batteryPluggCheck,
 * batteryPresent and status to turn integer codes into strings. An event with the same level and
 * status as the last sent one, within ten seconds of it, is dropped. Any other event updates the
 * shared latest battery level and is logged. When battery info display is on, it is also
 * serialized to JSON, stored in settings and sent over MessagingCenter. The throttle state lives
 * in three instance fields, so it applies per receiver instance.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Plugin.XamarinUtil.Logging;
using Plugin.XamarinUtil.Logging.Events;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Droid
{
    /// <summary>
    /// バッテリーブロードキャストレシーバー
    /// </summary>
    [BroadcastReceiver(Enabled = false, Exported = false)]
    [IntentFilter(
        new[] { global::Android.Content.Intent.ActionBatteryChanged },
        Priority = 2147483647
    )]
    public class BatteryBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>コンポーネント名</summary>
        public string ComponentName => Class.Name;
        /// <summary>バッテリーマネージャー</summary>
        private BatteryManager bManager;
        // Starts at MinValue so the elapsed time for the first broadcast is huge and that
        // broadcast always passes the throttle, whatever lastLevel and lastStatus hold.
        private DateTimeOffset lastLogTime = DateTimeOffset.MinValue;
        private int lastLevel;
        private string lastStatus;

        /// <summary>
        /// イベントハンドラ
        /// </summary>
        /// <param name="context">コンテキスト</param>
        /// <param name="intent">インテント</param>
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action.Equals(global::Android.Content.Intent.ActionBatteryChanged))
            {
                try
                {
                    var timestamp = DateTimeOffset.Now;
                    // The BatteryManager is fetched once and kept; baInfo reads properties through
                    // bManager, so this must run before the call below.
                    if (bManager == null)
                    {
                        bManager = (BatteryManager)MainActivity.GetCurrent().GetSystemService(global::Android.Content.Context.BatteryService);
                    }
                    var info = baInfo(timestamp, intent);

                    // Example: 80 and CHARGING sent at 12:00:00; the same values at 12:00:05 are
                    // dropped; level 81 at 12:00:05 is sent; 80 and CHARGING at 12:00:12 is sent,
                    // because 12 s is not under 10 s. Dropped events leave lastLogTime alone, so
                    // the window always counts from the last event that was sent.
                    if ((timestamp - lastLogTime).TotalMilliseconds < 10000 && info.Level == lastLevel && info.Status == lastStatus)   //前回送信から10秒以内かつ、前回から状態変化がない場合は送信抑止
                    {
                        return;
                    }
                    // The three fields change only for events that get past the throttle, and
                    // together they are the baseline for the next comparison.
                    lastStatus = info.Status;
                    lastLevel = info.Level;
                    lastLogTime = timestamp;

                    // The shared level is the clamped 0 to 100 value from baInfo, not the
                    // BatteryManager capacity ratio.
                    Galrinor.Shared.Global.LatestBatteryLevel = lastLevel;
                    EventLogger.LogBatteryInfo(info);
                    if (Settings.BatteryInfoVisible)
                    {
                        // This inner try means a serialization or messaging failure is logged with
                        // its own message; the level update and event log above have already
                        // happened.
                        try
                        {
                            var json = JsonConvert.SerializeObject(info);
                            Settings.LatestBatteryInfo = json;
                            // The JSON string itself is the sender; subscribers match on the
                            // "BatteryInfoUpdated" message name.
                            MessagingCenter.Send(json, "BatteryInfoUpdated");
                        }
                        catch (Exception e)
                        {
                            EventLogger.LogError("iMESH", "MessagingCenter.Send(BatteryInfoUpdated) Failed.", e);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as getting the system service or reading a property, is
                    // logged and swallowed, so the broadcast never throws out of OnReceive from
                    // inside this block.
                    EventLogger.LogError("iMESH", "BatteryBroadcastReceiver.OnReceive Failed.", ex);
                }
            }
        }

        /// <summary>
        /// バッテリー情報
        /// </summary>
        /// <param name="timestamp">タイムスタンプ</param>
        /// <param name="batteryStatus">バッテリー情報</param>
        /// <returns>バッテリー情報イベント</returns>
        private BatteryInfoEvent baInfo(DateTimeOffset timestamp, Intent batteryStatus)
        {
            // The timestamp is converted to UTC before formatting; in a .NET custom format the '/'
            // becomes the current culture's date separator.
            BatteryInfoEvent info = new BatteryInfoEvent
            {
                UpdateTime = timestamp.UtcDateTime.ToString("yyyy/MM/dd HH:mm:ss")
            };

            // The raw level is clamped to 0 to 100 and is not scaled by ExtraScale. A missing
            // extra gives -1, which becomes 0 with a warning; a value of 150 becomes 100.
            int bLevel = batteryStatus.GetIntExtra(BatteryManager.ExtraLevel, -1);
            if (bLevel < 0)
            {
                EventLogger.LogWarn("iMESH", $"BatteryBroadcastReceiver.OnReceive baInfo error. level:{bLevel} replace to 0");
                bLevel = 0;
            }
            else if (bLevel > 100)
            {
                EventLogger.LogWarn("iMESH", $"BatteryBroadcastReceiver.OnReceive baInfo error. level:{bLevel} replace to 100");
                bLevel = 100;
            }

            info.Level = bLevel;

            int bHealth = batteryStatus.GetIntExtra(BatteryManager.ExtraHealth, -1);
            // batteryHealth returns null for a missing extra (-1) or any unlisted code.
            info.Health = batteryHealth(bHealth);

            int bIcon = batteryStatus.GetIntExtra(BatteryManager.ExtraIconSmall, -1);
            info.Icon = bIcon;

            int bPlugg = batteryStatus.GetIntExtra(BatteryManager.ExtraPlugged, -1);
            // A missing extra (-1) falls through to "NOT PLUGGED".
            info.Plugged = batteryPluggCheck(bPlugg);

            bool bPresent = batteryStatus.GetBooleanExtra(BatteryManager.ExtraPresent, false);
            // A missing extra defaults to false and so maps to "NOT PRESENT".
            info.Present = batteryPresent(bPresent);

            int bScale = batteryStatus.GetIntExtra(BatteryManager.ExtraScale, -1);
            // Stored as read; -1 when the extra is absent.
            info.Scale = bScale;

            int bStatus = batteryStatus.GetIntExtra(BatteryManager.ExtraStatus, -1);
            // A missing extra or unlisted code gives "?", which still takes part in the throttle
            // comparison.
            info.Status = status(bStatus);

            // GetStringExtra yields null when the extra is absent, so Technology may be null.
            string bTechnology = batteryStatus.GetStringExtra(BatteryManager.ExtraTechnology);
            info.Technology = bTechnology;

            int bTemperature = batteryStatus.GetIntExtra(BatteryManager.ExtraTemperature, -1);
            // Example: 305 becomes 30.5; a missing extra gives -1, which becomes -0.1.
            info.Tempareture = ((float)bTemperature) / 10;       //この値を10℃ で割ることで温度を摂氏で取得できる

            int bVoltage = batteryStatus.GetIntExtra(BatteryManager.ExtraVoltage, -1);
            // Example: 4150 becomes 4.15; a missing extra gives -1, which becomes -0.001.
            info.Voltage = ((float)bVoltage) / 1000;     //この値は 電圧(V) * 1000 であるため、fv でそのまま出力すると小数点なしの 3395 などになってしまう

            // This is a separate percentage read from BatteryManager; it is not checked against
            // the clamped Level above.
            int bBatteryRatioInt = bManager.GetIntProperty((int)BatteryProperty.Capacity);
            info.RemainingCapacityRatio = bBatteryRatioInt;

            int bBatteryCapacity = bManager.GetIntProperty((int)BatteryProperty.ChargeCounter);
            info.BatteryCapacityMicroAh = bBatteryCapacity;

            int bDischargingTimeSeconds = bManager.GetIntProperty((int)BatteryProperty.CurrentAverage);
            info.DischargingTimeSeconds = bDischargingTimeSeconds;

            int bCurrentNow = bManager.GetIntProperty((int)BatteryProperty.CurrentNow);
            info.CurrentNow = bCurrentNow;

            // The energy counter is read through the long getter, and EnergyCounter keeps the full
            // long value.
            long bEnergyCounter = bManager.GetLongProperty((int)BatteryProperty.EnergyCounter);
            info.EnergyCounter = bEnergyCounter;

            return info;
        }

        /// <summary>
        /// バッテリ健康状態
        /// </summary>
        /// <param name="bh">バッテリー健康状態</param>
        /// <returns>健康状態</returns>
        private string batteryHealth(int bh)
        {
            // Stays null when no case matches, so Health serializes as null for unknown codes.
            string health = null;
            switch (bh)
            {
                case (int)BatteryHealth.Good:
                    health = "GOOD";
                    break;

                case (int)BatteryHealth.Dead:
                    health = "DEAD";
                    break;

                case (int)BatteryHealth.Cold:
                    health = "COLD";
                    break;

                case (int)BatteryHealth.Overheat:
                    health = "OVERHEAT";
                    break;

                case (int)BatteryHealth.OverVoltage:
                    health = "OVER_VOLTAGE";
                    break;

                case (int)BatteryHealth.Unknown:
                    health = "UNKNOWN";
                    break;

                case (int)BatteryHealth.UnspecifiedFailure:
                    health = "UNSPECIFIED_FAILURE";
                    break;
            }

            return health;
        }

        /// <summary>
        /// バッテリ充電方法確認
        /// </summary>
        /// <param name="bpl">バッテリ充電方法</param>
        /// <returns>充電方法</returns>
        private string batteryPluggCheck(int bpl)
        {
            // The default covers 0, a missing extra (-1) and any value not listed below.
            string plugg = "NOT PLUGGED";
            switch (bpl)
            {
                case (int)BatteryPlugged.Ac:
                    plugg = "PLUGGED AC";
                    break;

                case (int)BatteryPlugged.Usb:
                    plugg = "PLUGGED USB";
                    break;

                case (int)BatteryPlugged.Wireless:
                    plugg = "PLUGGED WIRELESS";
                    break;
            }

            return plugg;
        }

        /// <summary>
        /// 充電確認
        /// </summary>
        /// <param name="bpr">充電中フラグ</param>
        /// <returns>充電中:"PRESENT" or 充電中以外："NOT PRESENT" </returns>
        private string batteryPresent(bool bpr)
        {
            // Converts the presence flag into the string form used by the other fields.
            return bpr ? "PRESENT" : "NOT PRESENT";
        }

        /// <summary>
        /// バッテリ充電状態
        /// </summary>
        /// <param name="bst">バッテリ充電状態</param>
        /// <returns>充電状態</returns>
        private string status(int bst)
        {
            // "?" is kept for -1 or any status code not listed.
            string status = "?";

            switch (bst)
            {
                case (int)BatteryStatus.Charging:
                    status = "CHARGING";
                    break;

                case (int)BatteryStatus.Discharging:
                    status = "DISCHARGING";
                    break;

                case (int)BatteryStatus.Full:
                    status = "FULL";
                    break;

                case (int)BatteryStatus.NotCharging:
                    status = "NOT CHARGING";
                    break;

                case (int)BatteryStatus.Unknown:
                    status = "UNKNOWN";
                    break;
            }

            return status;
        }
    }
}
