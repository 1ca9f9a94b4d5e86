/*
 * Wraps the ChipSIM SDK to report and switch the device's SIM profiles, where profile Id 1 is the
 * physical SIM. It also works out when a sub profile should be reset. The device handle, SIM
 * manager, cached flags, busy time and latest reset request are static, so every instance shares
 * them. CanReadChipSIM opens the device and manager lazily; profile reads go through it and are
 * cached until ReloadSIM clears the handles and caches. Switches run under one lock and are
 * refused within a one-minute busy window after a switch. The constructor loads the auto-profile
 * settings and starts a loop that fetches the server's reset request, which GetResetTime combines
 * with the stored last switch time and the Reset setting.
 */
using Android.App;
using System;
using System.Collections.Generic;
using System.Linq;

using Com.Talnevio.Chipsim;
using Com.Talnevio.Chipsim.Device;
using Com.Talnevio.Chipsim.Model;

using Galrinor.Shared.MultiProfileSim;
using Galrinor.Shared.Data.Local;
using Plugin.XamarinUtil.Logging;

using Plugin.Galrinor.Models;

namespace Galrinor.Droid.MultiProfileSim
{
    public class SimManager : ISimManager
    {
        public event EventHandler<AutoProfileSettingChangedEventArgs> OnAutoProfileSettingChanged;
        /// <summary>
        /// Raised only when IsMultiProfileSim actually queries the SDK, meaning the first read
        /// after startup or after ReloadSIM, not on cached reads.
        /// </summary>
        public event EventHandler<SimChangedEventArgs> OnSimChanged;

        /// <summary>
        /// The setting is static and reloaded from storage by every constructor call, so the newest
        /// instance's load wins.
        /// </summary>
        private static AutoProfileSettings _setting;

        /// <summary>
        /// AndroidSim（仮想SIM）が有効（物理SIM or 仮想SIMのみ）
        /// </summary>
        public bool IsMultiProfileSim
        {
            get
            {
                try
                {
                    // The cached value is cleared only by ReloadSIM.
                    if (_isMultiProfileSim != null)
                        return _isMultiProfileSim.Value;

                    // More than one profile means multi-profile. A null list, which happens when
                    // the SDK cannot be read, is also cached as false until ReloadSIM.
                    var profiles = GetAllProfiles();
                    bool multi = (
                        profiles != null && profiles.Count > 1
                    );
                    _isMultiProfileSim = multi;

                    // 通知
                    try
                    {
                        OnSimChanged?.Invoke(this, new SimChangedEventArgs(multi));
                    }
                    catch(Exception ex)
                    {
                        Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.OnSimChanged error={ex.Message}");
                    }
                    return multi;
                }
                catch
                {
                    // An exception returns false without caching it, so the next read queries the
                    // SDK again.
                    return false;
                }
            }
        }

        public bool IsMainProfile
        {
            get
            {
                try
                {
                    if (_isMainProfile != null)
                        return _isMainProfile.Value;

                    var current = GetCurrentProfile();

                    // A null current profile is cached as not main, but an exception falls back to
                    // true below without caching.
                    bool main = (
                        current != null && current.Id == 1  // 1=物理SIM
                    );
                    _isMainProfile = main;
                    return main;
                }
                catch
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// AndroidSim（仮想SIM）が有効（仮想SIMのみ）
        /// </summary>
        public bool IsMultiProfileSimSubProfileEnable
        {
            get
            {
                try
                {
                    return (
                        IsMultiProfileSim &&        // 物理SIMと仮想SIM
                        !IsMainProfile  // 物理SIMではない＝仮想SIMのみ
                    );
                }
                catch
                {
                    return false;
                }
            }
        }

        static ChipSIMManager _chipsim = null;
        static ChipSIMDevice _device = null;

        /// <summary>
        /// This lock serializes the two public switch methods and the timed clearing of
        /// _switchedTime.
        /// </summary>
        static object _switchedTimeLock = new object();
        /// <summary>
        /// Non-null from the moment a switch call returns until about one minute later.
        /// </summary>
        static DateTimeOffset? _switchedTime = null;

        static ResetRequest _resetRequest = null;

        static bool? _isMultiProfileSim = null;
        static bool? _isMainProfile = null;

        public bool IsBusy => _switchedTime != null;

        public AutoProfileSettings AutoProfileSetting
        {
            get
            {
                // Callers get a copy, so changing it does not alter the shared setting; only the
                // setter replaces it.
                return _setting.Copy();
            }
            set
            {
                if (_setting.Equals(value)) return;
                _setting = value;
                try
                {
                    // A failure to persist is ignored; the in-memory value and the change event
                    // still take effect.
                    Settings.MultiProfileSimAutoProfileSettting = _setting;
                }
                catch
                {
                }

                try
                {
                    OnAutoProfileSettingChanged?.Invoke(this, new AutoProfileSettingChangedEventArgs(_setting));
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.OnAutoProfileSettingChanged() error={ex.Message}");
                }
            }
        }

        /// <summary>
        /// サブプロファイル切り替え
        /// </summary>
        /// <returns>戻り値＞０：待ち時間（秒）</returns>
        public int SwitchToSubProfile()
        {
            Plugin.XamarinUtil.Logging.EventLogger.LogInfo("iMESH", $"SimManager.SwitchToSubProfile()");
            // The checks and the switch run under the lock, so two switch requests cannot both
            // pass the IsBusy check.
            lock (_switchedTimeLock)
            {
                // 切替待ち
                if (!IsMultiProfileSim)
                    return -1; // 対象外
                if (IsBusy)
                    return -2; // 切替中にさらに切替
                if (!IsMainProfile)
                    return -3; // 既にサブプロファイル

                try
                {
                    var profiles = GetAllProfiles();
                    // The first profile whose Id is not 1 is treated as the sub profile.
                    var imsi = profiles?.FirstOrDefault(p => p.Id != 1)?.IMSI; // 1＝物理SIM

                    if (!string.IsNullOrEmpty(imsi))
                    {
                        return SwitchToProfile(imsi);
                    }
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.SwitchToSubProfile() error={ex.Message}");
                }
                // -9 is returned both when no IMSI is found and when an exception occurs.
                return -9; // エラー
            }
        }

        /// <summary>
        /// メインプロファイル切り替え
        /// </summary>
        /// <returns>戻り値＞０：待ち時間（秒）</returns>
        public int SwitchToMainProfile()
        {
            Plugin.XamarinUtil.Logging.EventLogger.LogInfo("iMESH", $"SimManager.SwitchToMainProfile()");
            lock (_switchedTimeLock)
            {
                if (!IsMultiProfileSim)
                    return -1; // 対象外
                if (IsBusy)
                    return -2; // 切替中にさらに切替
                if (IsMainProfile)
                    return -3; // 既にメインプロファイル

                try
                {
                    var profiles = GetAllProfiles();
                    // The profile with Id 1 is the switch target here.
                    var imsi = profiles?.FirstOrDefault(p => p.Id == 1)?.IMSI; // 1＝物理SIM

                    if (!string.IsNullOrEmpty(imsi))
                    {
                        return SwitchToProfile(imsi);
                    }
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.SwitchToMainProfile() error={ex.Message}");
                }
                return -9; // エラー
            }
        }

        private ProfileInfo GetCurrentProfile()
        {
            // Null means the SDK cannot be opened or the read threw; callers treat null as having
            // no current profile.
            if (CanReadChipSIM())
            {
                try
                {
                    return _chipsim.CurrentProfile;
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.GetCurrentProfile() error={ex.Message}");
                }
            }
            return null; // エラー
        }

        private IList<ProfileInfo> GetAllProfiles()
        {
            if (CanReadChipSIM())
            {
                try
                {
                    return _chipsim.GetAllProfiles(null);
                }
                catch (Exception ex)
                {
                    Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.GetAllProfiles() error={ex.Message}");
                }
            }
            return null; // エラー
        }

        public SimManager()
        {
            try
            {
                _setting = Settings.MultiProfileSimAutoProfileSettting;
                if (_setting == null) _setting = new AutoProfileSettings();

                // The background loop waits 10 seconds, then calls GerResetRequestTime every
                // minute until it returns true; for example, while UserAgent is null it keeps
                // retrying every minute. After that it hands over to an hourly timer and ends.
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    // 10秒後に周期リセット要求確認
                    await System.Threading.Tasks.Task.Delay(10000); // 10秒待つ

                    while (true)
                    {
                        bool chk = GerResetRequestTime();
                        if (chk)
                        {
                            // 周期リセット要求確認（1時間ごとにリセット要求がないか確認）
                            System.Timers.Timer timer_checkresetrequest = new System.Timers.Timer(1000 * 60 * 60);
                            timer_checkresetrequest.Elapsed += (sender, e) =>
                            {
                                // The hourly check ignores the result and only refreshes
                                // _resetRequest.
                                GerResetRequestTime();
                            };
                            timer_checkresetrequest.Start();
                            break;
                        }

                        await System.Threading.Tasks.Task.Delay(60000); // 1分毎に
                    }
                });
            }
            catch { }
        }

        /// <summary>
        /// No lock is taken here; both public callers already hold _switchedTimeLock.
        /// </summary>
        private int SwitchToProfile(string imsi)
        {
            Plugin.XamarinUtil.Logging.EventLogger.LogInfo("iMESH", $"SimManager.SwitchToProfile({imsi})");
            if (!CanReadChipSIM())
                return -1; // 対象外
            if (IsBusy)
                return -2; // 切替中にさらに切替

            try
            {
                var opInfo = new OperationInfo(OperationInfo.Type.Imsi);
                opInfo.SetIMSI(imsi);
                var ans = _chipsim.SwitchToProfile(opInfo);
                // The busy window starts only after the SDK call returns. If the call throws,
                // _switchedTime stays unchanged.
                _switchedTime = DateTimeOffset.Now;

                // 1分後に待機を解除
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    await System.Threading.Tasks.Task.Delay(1000 * 60 * 1); // 1分待つ
                    // The lock keeps this clearing from interleaving with a switch request that is
                    // checking IsBusy.
                    lock (_switchedTimeLock)
                    {
                        _switchedTime = null;
                    }
                });

                // The SDK's answer is passed to the caller unchanged.
                return ans;
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.SwitchToProfile() error={ex.Message}");
            }
            return -9; // エラー
        }

        /// <summary>
        /// ChipSIM SDKで、AndroidSIMの情報を読み取れるかどうか
        /// </summary>
        /// <returns></returns>
        private bool CanReadChipSIM()
        {
            try
            {
                // Both handles are cached after the first successful open.
                if (_chipsim != null && _device != null)
                    return true; // OK

                var nativedevice = new Com.Talnevio.Chipsim.Device.SelfDevice(Application.Context);
                _device = new ChipSIMDevice(nativedevice, null, 0);
                var imei = _device.DeviceInfo.IMEI;
                // With no IMEI, the device is closed but _device stays set and _chipsim stays
                // null, so this returns false and the next call opens a new device.
                if (string.IsNullOrEmpty(imei))
                {
                    _device.Close();
                }
                else
                {
                    _chipsim = _device.CreateChipSIMManager(0);
                }

                if (_chipsim != null && _device != null)
                    return true; // OK
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.CanReadChipSIM() error={ex.Message}");
            }

            return false; // NG
        }

        /// <summary>
        /// SIM情報をリセットする
        /// </summary>
        public bool ReloadSIM()
        {
            Console.WriteLine("MULTIPROF SimManager.ReloadSIM()");
            try
            {
                // Dispose errors only go to the console; each field is set to null either way.
                if (_chipsim != null)
                {
                    try
                    {
                        _chipsim.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"MULTIPROF _chipsim.Dispose error={ex.Message}");
                    }
                    _chipsim = null;
                }
                if (_device != null)
                {
                    try
                    {
                        _device.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"MULTIPROF _device.Dispose error={ex.Message}");
                    }
                    _device = null;
                }
                // Clearing the caches makes the next property reads query the SDK again, and
                // IsMultiProfileSim then raises OnSimChanged again.
                _isMultiProfileSim = null;
                _isMainProfile     = null;

                // The result shows whether the SDK could be opened again.
                return CanReadChipSIM();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"MULTIPROF SimManager.Reset() error={ex.Message}");
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.Reset() error={ex.Message}");
            }
            return false; // data not available
        }

        public string GetCurrentProfileName()
        {
            try
            {
                if (!IsMultiProfileSim)
                    return "-"; // MULTIPRO対象外

                var current = GetCurrentProfile();
                if (current == null)
                    return "-"; // データなし

                // Without an APN name, the profile id is shown, such as "profile2".
                if (current.APN == null || string.IsNullOrEmpty(current.APN.APN))
                    return $"profile{current.Id}";  // APNなし
                else
                    return current.APN.APN;         // APN名
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.GetCurrentProfileName() error={ex.Message}");
            }
            return "error"; // エラー
        }

        /// <summary>
        /// 前回の切替時間を保存する
        /// </summary>
        /// <param name="switchtime"></param>
        public void SetLastSwitchTime(DateTime? switchtime)
        {
            // A null value clears the stored time, and the next GetLastSwitchTime on a sub profile
            // then records the current time.
            Settings.MultiProfileSimLastSwitchTime = switchtime;
        }
        /// <summary>
        /// 前回の切替時間を取得する
        /// </summary>
        /// <returns></returns>
        private DateTime? GetLastSwitchTime()
        {
            // MULTIPROF対象外
            if (!IsMultiProfileSim)
                return null;

            // 物理SIM
            if (IsMainProfile)
                return null;

            // サブプロファイルの場合
            var time = Settings.MultiProfileSimLastSwitchTime;
            // If a sub profile is active and no time is stored, the current time becomes the
            // switch time, so the reset clock starts from the first check.
            if (time == null)
            {
                time = DateTime.Now;
                // サブプロファイルに変更した時間を記録する
                Settings.MultiProfileSimLastSwitchTime = time;
                EventLogger.LogInfo("iMESH", "MULTIPROF SimManager.GetResetTime() 前回切替時間を強制的にセット：" + time.Value.ToString());
            }
            return time;
        }
        /// <summary>
        /// 前回の切替時間からリセット時間を算出する
        /// </summary>
        /// <param name="switchtime"></param>
        /// <param name="resetvalue"></param>
        /// <returns></returns>
        private DateTime CalculateResetTime(DateTime switchTime, AutoProfileSettings.reset_values resetvalue)
        {
            DateTime resetTime;

            // Settings at or above Next0oclock mean a fixed hour on the day after the switch; the enum
            // value minus 100 gives that hour. Example: value 103 with a switch at 22:40 on the
            // 5th gives 03:00 on the 6th. Lower values are an hour count added to the switch time.
            // The resetvalue argument is not read; _setting.Reset is used instead.
            if (_setting.Reset >= AutoProfileSettings.reset_values.Next0oclock)
            {
                // 列挙型の数値からリセット時刻を計算する  (251020_add id1416)
                resetTime = new DateTime(switchTime.AddDays(1).Year, switchTime.AddDays(1).Month, switchTime.AddDays(1).Day,
                    (int)_setting.Reset - 100,  // 時刻 0～9
                    0,
                    0
                );
            }
            else
            {
                // カスタム時間設定にセットする　　(251020_add　id1416)
                resetTime = switchTime.AddHours((int)_setting.Reset);
            }
            return resetTime;
        }
        /// <summary>
        /// リセットすべき
        /// </summary>
        /// <returns>リセット時間, リセット不要ならnull</returns>
        public DateTime? GetResetTime()
        {
            try
            {
                // 前回の切替時間取得
                var time = GetLastSwitchTime();
                if (time == null)
                    return null;

                // A request counts only if it is not canceled and its local time is not before the
                // last switch. For example, with a switch at 09:00, a request at 10:30 returns
                // 10:30, while one at 08:00 is ignored.
                if (_resetRequest != null && !_resetRequest.IsCanceled)
                {
                    if (_resetRequest.RequestDatetime.ToLocalTime() >= time.Value)
                    {
                        EventLogger.LogInfo("iMESH", $"SimManager.GetResetTime() リセット要求を検知しました");
                        return _resetRequest.RequestDatetime.ToLocalTime();
                    }
                }

                // NotReset returns DateTime.MaxValue rather than null, so callers see a reset time that
                // is never reached instead of "not applicable".
                if (_setting.Reset == AutoProfileSettings.reset_values.NotReset)
                {
                    // 予約設定 → 永久にリセットしないようにする
                    return DateTime.MaxValue;
                }
                // The reset setting is used only after any server request has been checked, so a
                // valid request takes precedence over the schedule.
                var loctime = CalculateResetTime(time.Value, _setting.Reset);
                return loctime;
            }
            catch (Exception ex)
            {
                 Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.GetResetTime() error={ex.Message}");
            }
            // Errors return null, which callers cannot tell apart from "no reset needed".
            return null; // エラー
        }

        /// <summary>
        /// リセット要求時間を取得する
        /// </summary>
        /// <returns></returns>
        private bool GerResetRequestTime()
        {
            Console.WriteLine("SimManager 定期リセット要求確認　開始");
            try
            {
                // Returning true here ends the startup loop, because there is nothing to fetch
                // when the device is not multi-profile or is on the physical SIM.
                if (!IsMultiProfileSim)
                    return true; // MULTIPRO対象外で終了

                if (IsMainProfile)
                    return true; // 物理SIMの時は終了

                if (Galrinor.Shared.Global.UserAgent != null)
                {
                    // The stored request is replaced every time, so a null response removes an
                    // earlier request.
                    _resetRequest = Galrinor.Shared.Global.UserAgent.GetMultiProfileResetInfo();

                    if (_resetRequest != null)
                    {
                        EventLogger.LogInfo("iMESH", $"SimManager 定期リセット要求 Id={_resetRequest.Id}, CustomerCd={_resetRequest.CustomerCd}, RequestDatetimeUtc={_resetRequest.RequestDatetime}, RequestDatetime={_resetRequest.RequestDatetime.ToLocalTime()}, IsCanceled={_resetRequest.IsCanceled}");
                        Console.WriteLine($"SimManager 定期リセット要求 Id={_resetRequest.Id}, CustomerCd={_resetRequest.CustomerCd}, RequestDatetimeUtc={_resetRequest.RequestDatetime}, RequestDatetime={_resetRequest.RequestDatetime.ToLocalTime()}, IsCanceled={_resetRequest.IsCanceled}");
                    }
                        
                    // True means the server was reached, even when it returned no request.
                    return true; // 終了成功
                }
            }
            catch (Exception ex)
            {
                Plugin.XamarinUtil.Logging.EventLogger.LogWarn("iMESH", $"SimManager.定期リセット要求確認 error={ex.Message}");
                Console.WriteLine($"SimManager.定期リセット要求確認 error={ex.Message}");
            }
            return false; // 終了失敗
        }
    }
}
