/*
 * Keeps one static screen wake lock that turns the display on and keeps it bright for a limited
 * time, 180 seconds by default. GetWakeLock releases any existing lock before acquiring a new one,
 * so only one is ever kept. Release may be called at any time.
 */
using Android.Content;
using Android.OS;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Droid.Services
{
    internal class WakeLockManager
    {
        static PowerManager.WakeLock _wakeLock;

        /// <summary>
        /// WakeLock取得関数(Android Xamarin版)
        /// </summary>
        /// <param name="timeout">ロック保存期間</param>
        internal static void GetWakeLock(long timeout = 180 * 1000)
        {
            //PowerManagerの取得
            var pm = (PowerManager)global::Android.App.Application.Context.GetSystemService(Context.PowerService);

            //現状、ロックを持っている可能があり、解放しておく
            if (_wakeLock != null)
            {
                // Releasing first keeps a replaced lock from staying held until its own timeout
                // expires.
                Release();
            }

            //ロックの条件を指定し取得する
            _wakeLock = pm.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, "iMESH");

            //timeout 指定時間経過するとロックが勝手に開放される
            _wakeLock.Acquire(timeout);
        }

        /// <summary>
        /// WakeLock解除関数(Android Xamarin版)
        /// </summary>
        internal static void Release()
        {
            if (_wakeLock != null)
            {
                // IsHeld is checked because the timeout may already have released the lock, and
                // the wrapper is disposed either way.
                if (_wakeLock.IsHeld) _wakeLock.Release();
                _wakeLock.Dispose();
                _wakeLock = null;
            }
        }

    }
}
