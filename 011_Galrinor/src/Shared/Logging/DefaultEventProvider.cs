/*
 * Forwards event log entries to the library's Logger as JSON text, one call per entry, and the
 * adapter hands the logging library a new DefaultEventLogger through NewLogger. Write returns at
 * once and does the work on a pool task. A static semaphore shared by every DefaultEventLogger
 * instance lets only one batch be printed at a time, so the lines of two batches do not mix.
 */
using Newtonsoft.Json;
using Plugin.XamarinUtil;
using Plugin.XamarinUtil.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Galrinor.Shared.Data.Local;

namespace Galrinor.Shared.Logging
{
    /// <summary>
    /// 既定のロガー
    /// </summary>
    public class DefaultEventLogAdapter : IEventLogAdapter
    {
        /// <summary>
        /// アダプター経由のログ出力を行うロガーを生成する
        /// </summary>
        public IEventLogger NewLogger()
        {
            return new DefaultEventLogger();
        }
    }

    /// <summary>
    /// 既定のロガー
    /// </summary>
    internal class DefaultEventLogger : IEventLogger
    {
        /// <summary>
        /// Static, so loggers from every NewLogger call share one gate. A count of 1 lets a single
        /// batch run at a time, in whatever order the tasks acquire it.
        /// </summary>
        private static SemaphoreSlim _loggerSemaphoreSlim = new SemaphoreSlim(1, 1);

        public void Write(EventLog[] eventLogs)
        {
            // The caller neither waits nor sees exceptions, and the eventLogs array is read later
            // on the pool thread, after Write has returned.
            Task.Run(async () =>
            {
                await _loggerSemaphoreSlim.WaitAsync();

                try
                {
                    foreach (var e in eventLogs)
                    {
                        // The try is per entry, so a null Level or a serialization failure drops
                        // only that entry and the loop goes on.
                        try
                        {
                            // ToLower makes the match case-insensitive. A level outside the six
                            // listed cases matches nothing and is skipped without output.
                            switch (e.Level.ToLower())
                            {
                                case "info":
                                    Logger.Info("iMESH", JsonConvert.SerializeObject(e));
                                    break;
                                case "warn":
                                    Logger.Warn("iMESH", JsonConvert.SerializeObject(e));
                                    break;
                                case "error":
                                    Logger.Error("iMESH", JsonConvert.SerializeObject(e), null);
                                    break;
                                // fatal has no Logger method of its own here and goes to
                                // Logger.Error like error; trace and debug likewise both go to
                                // Logger.Debug.
                                case "fatal":
                                    Logger.Error("iMESH", JsonConvert.SerializeObject(e), null);
                                    break;
                                case "trace":
                                    Logger.Debug("iMESH", JsonConvert.SerializeObject(e));
                                    break;
                                case "debug":
                                    Logger.Debug("iMESH", JsonConvert.SerializeObject(e));
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                finally
                {
                    // Released in finally, so a batch that throws cannot leave the gate held and
                    // block every later Write.
                    _loggerSemaphoreSlim.Release();
                }
            });
        }

    }
}
