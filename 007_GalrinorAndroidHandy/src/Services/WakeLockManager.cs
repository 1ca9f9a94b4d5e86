/*
 * Holds at most one Android wake lock at a time in a static field shared by both acquire methods,
 * each of which releases any existing lock before creating its own.
 */
using Android.Content;
using Android.OS;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Galrinor.Shared;


namespace Galrinor.Android.Handy.Services
{
    public class WakeLockManager
    {

        static PowerManager.WakeLock _wakeLock;

        /// <summary>
        /// Wakes and brightens the screen for the timeout in milliseconds, 180000 by default or
        /// about three minutes, after which the system drops the lock even if Release is never
        /// called.
        /// </summary>
        public static void GetWakeLock(long timeout = 180000L) //漏れ防止。約3分
        {
            var context = global::Android.App.Application.Context;
            PowerManager powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            if (_wakeLock != null)
            {
                Release();
            }
            _wakeLock = powerManager.NewWakeLock(WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup | WakeLockFlags.OnAfterRelease, "iMESH");
            _wakeLock.Acquire(timeout);
        }

        /// <summary>
        /// 近接センサー通話中に使用するWakeLock (使用後はnullに戻すこと)
        /// </summary>
        public static void GetWakeLockProximity()
        {
            var context = global::Android.App.Application.Context;
            PowerManager powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            if (_wakeLock != null)
            {
                Release();
            }
            _wakeLock = powerManager.NewWakeLock(WakeLockFlags.ProximityScreenOff, "iMESH"); // 近接センサーのみ使いたいので、全てのフラグはいらない
            // Acquired without a timeout, so this lock stays held until Release is called.
            _wakeLock.Acquire();
        }

        public static void Release()
        {
            if (_wakeLock != null)
            {
                // A timed lock may already have run out, so Release is called only while it is
                // still held; the lock is then disposed and the field cleared either way.
                if (_wakeLock.IsHeld)
                {
                    _wakeLock.Release();
                }
                _wakeLock.Dispose();
                _wakeLock = null;
            }
        }

    }
}
