/*
 * Runs a background loop of automatic update checks. Each pass starts AppUpdater with the
 * configured auto-update URL when both the app configuration and the settings allow it, then waits
 * three hours. The single instance starts the loop when it is created, unless
 * Settings.AutoAppUpdate is Disable. Stop cancels the wait so the loop ends, and a later Start
 * begins a new loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.XamarinUtil.Logging;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Droid
{
    /// <summary>
    /// Checks the update server for a new app package every three hours while Settings.AutoAppUpdate
    /// asks for scheduled updates (otherwise the app updates only at start).
    /// </summary>
    public class AutoAppUpdater
    {
        private static readonly TimeSpan Interval = TimeSpan.FromHours(3);
        private static AutoAppUpdater _instance;
        private CancellationTokenSource _cts;

        private AutoAppUpdater()
        {
            if (Settings.AutoAppUpdate != (int)AutoAppUpdateMode.Disable)
            {
                Start();
            }
        }

        public static AutoAppUpdater GetInstance()
        {
            if (_instance == null)
            {
                _instance = new AutoAppUpdater();
            }
            return _instance;
        }

        public void Start()
        {
            // A loop that has not been stopped keeps running, so a second Start does nothing.
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                return;
            }
            EventLogger.LogDebug("iMESH", "SYSUPD AutoAppUpdater.Start");
            // The loop keeps its own source, so a newer Start after Stop does not revive the old
            // loop.
            var cts = _cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                // The first check runs at once on start, then one follows every Interval.
                while (!cts.IsCancellationRequested)
                {
                    if (AppConfiguration.AutoUpdateEnable && Settings.AutoUpdateEnable)
                    {
                        // false marks the run as automatic, so it shows no toasts.
                        AppUpdater.Start(AppConfiguration.GetIntance().GetAutoUpdateUrl(), false, false);
                    }
                    try
                    {
                        // Stop cancels this wait; the exception is swallowed, and the loop
                        // condition then ends the loop.
                        await Task.Delay(Interval, cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            });
        }

        public void Stop()
        {
            EventLogger.LogDebug("iMESH", "SYSUPD AutoAppUpdater.Stop");
            _cts?.Cancel();
        }
    }
}
