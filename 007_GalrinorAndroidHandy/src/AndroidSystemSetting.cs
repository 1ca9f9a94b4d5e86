/*
 * Reads and writes Android settings values through the application context's content resolver,
 * across the System, Secure and Global tables. Every getter catches all exceptions and returns -1
 * in that case. Several getters also report a missing key as 0. No setter catches anything, and
 * the boolean setters store 1 or 0. CanWrite and RequestPermissionForResult let callers check for,
 * and ask for, the right to change system settings before they use the System-table setters.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Provider;
using Android.Util;
using System;

namespace Galrinor.Android.Handy
{
    public class AndroidSystemSetting
    {
        /// <summary>
        /// システムの書き込み許可ステータスを取得
        /// </summary>
        /// <returns>許可ステータス</returns>
        public static bool CanWrite()
        {
            try
            {
                return global::Android.Provider.Settings.System.CanWrite(global::Android.App.Application.Context);
            }
            catch { }
            // Reached only when the check throws, so an error counts as not permitted.
            return false;
        }

        /// <summary>
        /// システムの書き込み要求
        /// </summary>
        /// <param name="activity">ハンドルしたいアクティビティ</param>
        /// <param name="code">要求コード</param>
        public static void RequestPermissionForResult(Activity activity, int code)
        {
            try
            {
                // Opens the system screen where the user can grant this package the right to
                // modify system settings. The outcome comes back to the activity's result callback
                // under the given code. Any failure to start the screen is silently ignored.
                var intent = new Intent("android.settings.action.MANAGE_WRITE_SETTINGS");
                string packageName = global::Android.App.Application.Context.PackageName;
                // The package: URI points the screen at this app.
                intent.SetData(global::Android.Net.Uri.Parse("package:" + packageName));
                activity.StartActivityForResult(intent, code);
            }
            catch { }
        }


        /// <summary>
        /// スクリーンオフタイマーを取得
        /// </summary>
        public static int GetScreenOffTimeout()
        {
            try
            {
                // -1 stands both for a missing key and, through the catch, for a read error. A
                // stored value is the timeout in milliseconds.
                int value = global::Android.Provider.Settings.System.GetInt(global::Android.App.Application.Context.ContentResolver, global::Android.Provider.Settings.System.ScreenOffTimeout, -1);
                return value;
            }
            catch { }
            return -1;
        }
        /// <summary>
        /// スクリーンオフタイマーを設定                
        /// </summary>
        /// <param name="msec">スクリーンオフまでの起動(ミリ秒) BM-7800 では 3000-600000 ms</param>
        public static void SetScreenOffTimeout(int msec = 15000)
        {
            // There is no range check or catch here, so errors reach the caller. The default of
            // 15000 writes 15 seconds.
            global::Android.Provider.Settings.System.PutInt(global::Android.App.Application.Context.ContentResolver, global::Android.Provider.Settings.System.ScreenOffTimeout, msec);
        }

        public static int GetBatteryProtectSetting()
        {
            try
            {
                int defVal = -1;
                // A missing key comes back as -1 and is reported as 0, so -1 from this method
                // means the read threw. A value actually stored as -1 is also reported as 0.
                int value = global::Android.Provider.Settings.System.GetInt(global::Android.App.Application.Context.ContentResolver, "battery_protect_setting", defVal);
                if(value == defVal)
                {
                    value = 0;
                }
                return value;
            }
            catch { }
            return -1;
        }
        /// <summary>
        /// バッテリー保護モード設定
        /// </summary>
        public static void SetBatteryProtectSetting(bool enabled)
        {
            global::Android.Provider.Settings.System.PutInt(global::Android.App.Application.Context.ContentResolver, "battery_protect_setting", enabled ? 1 : 0);
        }

        public static int GetUsbPowerMode()
        {
            try
            {
                int defVal = -1;
                // Same mapping as the battery setting: a missing key gives 0 and a failed read
                // gives -1.
                int value = global::Android.Provider.Settings.System.GetInt(global::Android.App.Application.Context.ContentResolver, "power_off_mode", defVal);
                if (value == defVal)
                {
                    value = 0;
                }
                return value;
            }
            catch { }
            return -1;
        }
        /// <summary>
        /// USB充電設定                
        /// </summary>
        public static void SetUsbPowerMode(bool enabled)
        {
            global::Android.Provider.Settings.System.PutInt(global::Android.App.Application.Context.ContentResolver, "power_off_mode", enabled ? 1 : 0);
        }


        public static int GetDisplayDensityForced()
        {
            try
            {
                int defVal = -1;
                // Unlike the System-table getters, a missing key is not remapped, so -1 means the
                // key is absent or the read failed.
                int value = global::Android.Provider.Settings.Secure.GetInt(global::Android.App.Application.Context.ContentResolver, "display_density_forced", defVal);
                return value;
            }
            catch { }
            return -1;
        }

        public static void SetDisplayDensityForced(int dpi)
        {
            // Writes whatever dpi is given, with no range check. Errors propagate to the caller.
            global::Android.Provider.Settings.Secure.PutInt(global::Android.App.Application.Context.ContentResolver, "display_density_forced", dpi);
        }

        /// <summary>
        /// 機内モードを設定
        /// </summary>
        public static void SetAirplaneMode(bool enabled)
        {
            // Only the Global setting value is written; the code sends no broadcast of the change.
            Settings.Global.PutInt(global::Android.App.Application.Context.ContentResolver, "airplane_mode_on", enabled ? 1 : 0);
        }
        /// <summary>
        /// 機内モードを取得
        /// </summary>
        public static int GetAirplaneMode()
        {
            try
            {
                int defVal = -1;
                // Returns the stored value as is, which is 1 or 0 when SetAirplaneMode wrote it,
                // or -1 when the key is missing or the read fails.
                int value = Settings.Global.GetInt(global::Android.App.Application.Context.ContentResolver, "airplane_mode_on", defVal);
                return value;
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// データローミングを設定
        /// </summary>
        public static void SetDataRoaming(bool enabled)
        {
            Settings.Global.PutInt(global::Android.App.Application.Context.ContentResolver, "data_roaming", enabled ? 1 : 0);
        }
        /// <summary>
        /// データローミングを取得
        /// </summary>
        public static int GetDataRoaming()
        {
            try
            {
                int defVal = -1;
                int value = Settings.Global.GetInt(global::Android.App.Application.Context.ContentResolver, "data_roaming", defVal);
                return value;
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// モバイルデータを設定
        /// </summary>
        public static void SetMobileData(bool enabled)
        {
            // Mobile data is kept in the Secure table here, while roaming and airplane mode use
            // Global.
            Settings.Secure.PutInt(global::Android.App.Application.Context.ContentResolver, "mobile_data", enabled ? 1 : 0);
        }
        /// <summary>
        /// モバイルデータを取得
        /// </summary>
        public static int GetMobileData()
        {
            try
            {
                int defVal = -1;
                int value = Settings.Secure.GetInt(global::Android.App.Application.Context.ContentResolver, "mobile_data", defVal);
                return value;
            }
            catch { }
            return -1;
        }


        public static int GetWakeOnKeySetting()
        {
            try
            {
                int defVal = -1;
                // Read from the Global table, with the same missing-key-to-0 mapping as the
                // System-table battery and USB settings.
                int value = global::Android.Provider.Settings.Global.GetInt(global::Android.App.Application.Context.ContentResolver, "wake_on_key_setting", defVal);
                if(value == defVal)
                {
                    value = 0;
                }
                return value;
            }
            catch { }
            return -1;
        }
        /// <summary>
        /// ウェークオンキーセットティング設定                
        /// </summary>
        public static void SetWakeOnKeySetting(bool enabled)
        {
            global::Android.Provider.Settings.Global.PutInt(global::Android.App.Application.Context.ContentResolver, "wake_on_key_setting", enabled ? 1 : 0);
        }
        
    }
}
