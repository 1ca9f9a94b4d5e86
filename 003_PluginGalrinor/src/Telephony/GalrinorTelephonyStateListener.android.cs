/*
 * Subscribes to Android signal-strength updates and turns each update into one log line for
 * PMonLog; nothing else is done with the data. Start registers this listener with the
 * TelephonyManager. Each callback reads the network type and the overall signal level, plus the
 * ASU and dBm values of registered cells whose type matches.
 */
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Telephony;
using AndroidX.Core.Content;
using Plugin.Galrinor.UserAgents.Legacy;
using Plugin.XamarinUtil.Logging;
using System.Collections.Generic;
using System.Text;
using Application = Android.App.Application;

namespace Plugin.Galrinor.Telephony
{
    /// <summary>
    /// VPT用 PhoneStateListener
    /// - 通常使われているPhoneStateListenerとは違い、信号強度のログ出力の為のみに使用されるListener
    /// </summary>
    internal class GalrinorTelephonyStateListener : PhoneStateListener
    {
        /// <summary>
        /// リスナーを開始する
        /// </summary>
        internal void Start()
        {
            this.PlatformStart();
        }

        /// <summary>
        /// 端末依存の処理 リスナーを開始する
        /// </summary>
        private void PlatformStart()
        {
            try
            {
                TelephonyManager tel = (TelephonyManager)Application.Context.GetSystemService(Android.Content.Context.TelephonyService);
                if (tel != null)
                {
                    // Only signal-strength changes are requested, so OnSignalStrengthsChanged is
                    // the callback that fires.
                    tel.Listen(this, PhoneStateListenerFlags.SignalStrengths);
                }
            }
            catch (Java.Lang.SecurityException)
            {
                EventLogger.LogWarn("GalrinorXamarinSDK", "TelephonyManagerにアクセスできません。パーミッションが不足しています。");
            }
        }

        /// <summary>
        /// 信号強度受信処理
        /// </summary>
        /// <param name="signalStrength">電話機ネットワーク信号強度を包含する不変クラス</param>
        public override void OnSignalStrengthsChanged(Android.Telephony.SignalStrength signalStrength)
        {
            base.OnSignalStrengthsChanged(signalStrength);
            try
            {
                // パーミッションチェックは通常不要なはず
                if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.ReadPhoneState) != Permission.Granted)
                {
                    return;
                }
                TelephonyManager tel = (TelephonyManager)Application.Context.GetSystemService(Android.Content.Context.TelephonyService);
                var networkType = tel.NetworkType;
                var log = new StringBuilder($"NetworkType = {tel.NetworkType.ToString()}, SignalLevel = {signalStrength.Level}");
                try
                {
                    // パーミッションチェック
                    if (ContextCompat.CheckSelfPermission(Application.Context, Android.Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
                    {
                        return;
                    }
                    // AllCellInfo can be null, and then the log line holds only the network type
                    // and level.
                    IList<CellInfo> cellInfos = tel.AllCellInfo;
                    if (cellInfos != null)
                    {
                        foreach (CellInfo c in cellInfos)
                        {
                            if (c.IsRegistered)
                            {
                                // CDMA and LTE cells are reported only when they match the current
                                // network type, while GSM cells are reported regardless, giving a
                                // line such as "NetworkType = Lte, SignalLevel = 3, asu = 40, dBm
                                // = -100".
                                if (c is CellInfoCdma && networkType == NetworkType.Cdma)
                                {
                                    CellInfoCdma v = (CellInfoCdma)c;
                                    log.Append($", asu = {v.CellSignalStrength.AsuLevel}, dBm = {v.CellSignalStrength.Dbm}");
                                }
                                else if (c is CellInfoLte && networkType == NetworkType.Lte)
                                {
                                    CellInfoLte v = (CellInfoLte)c;
                                    log.Append($", asu = {v.CellSignalStrength.AsuLevel}, dBm = {v.CellSignalStrength.Dbm}");
                                }
                                else if (c is CellInfoGsm)
                                {
                                    CellInfoGsm v = (CellInfoGsm)c;
                                    log.Append($", asu = {v.CellSignalStrength.AsuLevel}, dBm = {v.CellSignalStrength.Dbm}");
                                }
                            }
                        }
                    }
                }
                catch (Java.Lang.SecurityException se)
                {
                    // A SecurityException while reading cells is logged, and the line built so far
                    // is still written below.
                    EventLogger.LogError("GalrinorXamarinSDK", "TelephonyManagerにアクセスできません。パーミッションが不足しています。", se, false);
                }
                PMonLog.WriteSignalStrength(log.ToString());
            }
            catch (Java.Lang.SecurityException se)
            {
                EventLogger.LogError("GalrinorXamarinSDK", "TelephonyManagerにアクセスできません。パーミッションが不足しています。", se, false);
            }
        }
    }
}
