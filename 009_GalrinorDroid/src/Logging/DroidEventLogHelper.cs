/*
 * Sets up the shared event logger and an Android JobScheduler job that flushes it repeatedly.
 * InitEventLogger initializes the logger only once and schedules the flush job with id 1.
 * EventLogJobScheduler makes that job periodic when the flush interval setting is 15 minutes or
 * more; otherwise it makes a one-shot job with a minimum delay. In the one-shot case,
 * EventLogFlushJob schedules id 1 again after each flush, which chains the runs into a repeating
 * cycle.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.App.Job;
using Android.OS;

namespace Galrinor.Droid.Logging
{
    using Galrinor.Shared.Data.Local;

    public static class AndroidEventLogHelper
    {
        public static void InitEventLogger(Context context, string productName, bool useFirehose = false)
        {
            if (!Plugin.XamarinUtil.Logging.EventLogger.IsInitialized)
            {
                Galrinor.Shared.Logging.EventLogHelper.InitEventLogger(productName, useFirehose);
                // Job id 1 is reused everywhere, and JobScheduler replaces a scheduled job with
                // the same id, so at most one flush job is pending.
                int jobId = EventLogJobScheduler.StartFlushJob(context, 1);
            }
        }

        /// <summary>
        /// イベントログの先頭にデバイスの情報を書く
        /// </summary>
        /// <param name="firmwareVersionString"></param>
        public static void WriteStartupLog(string firmwareVersionString)
        {
            Galrinor.Shared.Logging.EventLogHelper.WriteStartupLog(firmwareVersionString);
        }
    }

    /// <summary>
    /// Android requires the BIND_JOB_SERVICE permission on a JobService. Name fixes the Java class
    /// name the system binds to.
    /// </summary>
    [Service(Permission = "android.permission.BIND_JOB_SERVICE", Name = "jp.renvero.imesh.EventLogFlushJob")]
    public class EventLogFlushJob : JobService
    {
        public override bool OnStartJob(JobParameters jobParams)
        {
            // The flush runs on a thread-pool task. Returning true tells the system the job is
            // still running until JobFinished is called.
            Task.Run(() =>
            {
                Console.WriteLine($"imeshlog {DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss")} EventLogger.Flush Interval={Settings.FlushLogIntervalMinutes}");
                try
                {
                    // Flush errors are swallowed so the rescheduling step below still runs.
                    Plugin.XamarinUtil.Logging.EventLogger.Flush();
                }
                catch { }

                // V2.5 #1424 3.83.000 Interval設定が15分未満の時はJOBを再作成する
                if (Settings.FlushLogIntervalMinutes < 15)
                {
                    try
                    {
                        // This schedules the next one-shot run after another interval. Without it,
                        // sub-15-minute intervals would flush only once.
                        int jobId = EventLogJobScheduler.StartFlushJob(global::Android.App.Application.Context, 1);
                        StopSelf();
                    }
                    catch { }
                }

                // needsReschedule is false, so the system does not retry this run; later runs come
                // from the periodic job or the rescheduling above.
                JobFinished(jobParams, false);
            });

            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            // If the system stops the job early, returning false asks it not to reschedule that
            // run.
            return false;
        }
    }

    public static class EventLogJobScheduler
    {
        public static int StartFlushJob(Context context, int jobId)
        {
            var builder = CreateJobBuilderUsingJobId<EventLogFlushJob>(context, jobId);
            // Android's minimum periodic interval is 15 minutes. For example, a setting of 30
            // gives a periodic job every 1,800,000 ms, while a setting of 5 gives a one-shot job
            // delayed at least 300,000 ms.
            if (Settings.FlushLogIntervalMinutes >= 15)
            {
                builder.SetPeriodic((long)TimeSpan.FromMinutes(Settings.FlushLogIntervalMinutes).TotalMilliseconds);
            }
            else
            {
                // V2.5 #1424 3.83.000 待機時間を指定する
                builder.SetMinimumLatency((long)TimeSpan.FromMinutes(Settings.FlushLogIntervalMinutes).TotalMilliseconds);
            }

            var jobInfo = builder.Build();
            var jobScheduler = (JobScheduler)context.GetSystemService(Context.JobSchedulerService);
            // The value returned is JobScheduler's success or failure result code, not the job id.
            return jobScheduler.Schedule(jobInfo);
        }

        private static JobInfo.Builder CreateJobBuilderUsingJobId<T>(Context context, int jobId) where T : JobService
        {
            // The ComponentName points at the Java class generated for the JobService type T.
            var javaClass = Java.Lang.Class.FromType(typeof(T));
            var serviceComponent = new ComponentName(context, javaClass);
            return new JobInfo.Builder(jobId, serviceComponent);
        }
    }
}
