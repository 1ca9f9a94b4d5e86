/*
 * Runs one app update at a time on the thread pool. It downloads the package from a URL and finds
 * the APK in it. It then checks that the APK is this app at a higher version and starts
 * AutoAppUpdaterActivity with the APK's path. AppAutoInstall is the later step that streams that
 * APK into a package installer session. Each failing stage logs, shows its message and stops, but
 * only manual runs show messages, dispatched to the UI thread. _running makes a second Start,
 * while one runs, only report that a download is underway.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Plugin.XamarinUtil.Logging;
using Galrinor.Android.Handy;
using Galrinor.Shared.Resx;
using Application = Android.App.Application;

namespace Galrinor.Droid
{
    /// <summary>
    /// Downloads the app's update package from the update server, checks its version against the
    /// installed one and hands it to AutoAppUpdaterActivity, which installs it after a countdown.
    /// The package is an APK, or a zip holding one.
    /// </summary>
    public static class AppUpdater
    {
        /// <summary>
        /// Intent extra key under which AutoAppUpdaterActivity receives the APK path.
        /// </summary>
        public const string APK_FILE = "AppAutoUpdater.APK_FILE";

        /// <summary>
        /// Shared by every update; the ten-minute timeout covers the whole download, because the
        /// body is read in full.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };
        /// <summary>
        /// 1 while an update runs; Start sets it atomically and the task's finally clears it.
        /// </summary>
        private static int _running;

        /// <summary>
        /// isManual shows each step as a toast; an automatic update is silent.
        /// </summary>
        public static void Start(string url, bool isManual, bool isDirectModeChange)
        {
            // Exchange tests and sets in one step, so two callers at the same moment cannot both
            // start.
            if (Interlocked.Exchange(ref _running, 1) == 1)
            {
                Notify(isManual, AppResources.Msg_AppUpdateAlreadyDownloading);
                return;
            }
            EventLogger.LogDebug("iMESH", $"SYSUPD AppUpdater.Start url={url} manual={isManual} direct={isDirectModeChange}");
            Task.Run(async () =>
            {
                try
                {
                    // Failures not handled inside UpdateAsync, such as package manager errors,
                    // land in the catch below and show the general error.
                    await UpdateAsync(url, isManual);
                }
                catch (Exception ex)
                {
                    EventLogger.LogError("iMESH", "SYSUPD AppUpdater error", ex, false);
                    Notify(isManual, AppResources.Msg_AppUpdateError);
                }
                finally
                {
                    // Cleared on every outcome, early returns included, so the next Start can run.
                    _running = 0;
                }
            });
        }

        private static async Task UpdateAsync(string url, bool isManual)
        {
            var context = Application.Context;
            var dir = Path.Combine(context.FilesDir.AbsolutePath, "update");
            Directory.CreateDirectory(dir);
            // The same two files are overwritten on each update, so only the latest download stays
            // on disk.
            var packagePath = Path.Combine(dir, "package");
            var apkPath = Path.Combine(dir, "update.apk");

            Notify(isManual, AppResources.Msg_AppUpdateDownloadStart);
            try
            {
                using (var response = await _httpClient.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();
                    // The whole body is held in memory before it is written.
                    await File.WriteAllBytesAsync(packagePath, await response.Content.ReadAsByteArrayAsync());
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogWarn("iMESH", $"SYSUPD AppUpdater download error {ex.Message}");
                Notify(isManual, AppResources.Msg_AppUpdateDownload_Error);
                return;
            }

            try
            {
                // An APK is itself a zip, so one open serves both cases; a file that is not a zip
                // at all throws here and is reported as an unzip error.
                using (var zip = ZipFile.OpenRead(packagePath))
                {
                    // Takes the first entry ending in .apk, in any letter case; an entry inside a
                    // folder counts, since FullName includes its path.
                    var apkEntry = zip.Entries.FirstOrDefault(e => e.FullName.EndsWith(".apk", StringComparison.OrdinalIgnoreCase));
                    if (apkEntry != null)
                    {
                        apkEntry.ExtractToFile(apkPath, true);
                    }
                    else if (zip.GetEntry("AndroidManifest.xml") != null)
                    {
                        // No APK inside, but a top-level manifest, means the package is the APK
                        // itself, so it is copied unchanged.
                        File.Copy(packagePath, apkPath, true);
                    }
                    else
                    {
                        throw new InvalidDataException("no apk in the package");
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.LogWarn("iMESH", $"SYSUPD AppUpdater unzip error {ex.Message}");
                Notify(isManual, AppResources.Msg_AppUpdateUnZipError);
                return;
            }

            Notify(isManual, AppResources.Msg_AppUpdateVerificationStart);
            var archive = context.PackageManager.GetPackageArchiveInfo(apkPath, 0);
            // Rejects a file the package manager cannot read as an APK, and any APK of another
            // package.
            if (archive == null || archive.PackageName != context.PackageName)
            {
                Notify(isManual, AppResources.Msg_AppUpdateFileVersionError);
                return;
            }
            var installed = context.PackageManager.GetPackageInfo(context.PackageName, 0);
            // Only a strictly higher version goes on: archive 105 against installed 105 is
            // skipped, while 106 continues.
            if (archive.LongVersionCode <= installed.LongVersionCode)
            {
                Notify(isManual, AppResources.Msg_AppUpdateSkipSameVersion);
                return;
            }

            var intent = new Intent(context, typeof(AutoAppUpdaterActivity));
            // Needed because the activity is started from the application context, not from an
            // activity.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.PutExtra(APK_FILE, apkPath);
            context.StartActivity(intent);
        }

        /// <summary>
        /// Installs the APK through a package installer session; the result comes back through
        /// pendingIntent.
        /// </summary>
        public static void AppAutoInstall(string apkFile, PendingIntent pendingIntent)
        {
            var installer = Application.Context.PackageManager.PackageInstaller;
            // FullInstall replaces the whole app with the written APK.
            int sessionId = installer.CreateSession(new PackageInstaller.SessionParams(PackageInstallMode.FullInstall));
            var session = installer.OpenSession(sessionId);
            // The session's file is named package and sized to the APK, so the installer knows the
            // full length.
            using (var input = File.OpenRead(apkFile))
            using (var output = session.OpenWrite("package", 0, input.Length))
            {
                input.CopyTo(output);
                // Fsync makes the written bytes durable before Commit hands them to the installer.
                session.Fsync(output);
            }
            session.Commit(pendingIntent.IntentSender);
        }

        private static void Notify(bool isManual, string message)
        {
            if (isManual)
            {
                // Updates run on the thread pool, so the toast goes through the MAUI dispatcher;
                // with no current application nothing is shown.
                Microsoft.Maui.Controls.Application.Current?.Dispatcher.Dispatch(() => new ToastService().ShowToast(message));
            }
        }
    }
}
