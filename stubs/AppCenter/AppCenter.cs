// Stand-in for the Microsoft.AppCenter, .Analytics and .Crashes packages (not served). Nothing is
// sent anywhere: tracked events are kept in Analytics.Events, Start remembers the services, the user id is kept, and an unhandled exception is
// written with the app's error attachments to the folder APPCENTER_CRASH_DIR (default: the
// system's temporary folder, "appcenter-crashes").
using System.Text;
using Microsoft.AppCenter.Crashes;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            if (Configured)
                return;
            Configured = true;
            if (services.Contains(typeof(Crashes.Crashes)))
                AppDomain.CurrentDomain.UnhandledException += (s, e) => Crashes.Crashes.Keep(e.ExceptionObject as Exception);
        }

        public static void SetUserId(string userId) => UserId = userId;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>The events tracked so far, in order (nothing is sent).</summary>
        public static List<(string Name, IDictionary<string, string> Properties)> Events { get; } = new();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events)
                Events.Add((name, properties));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
        public string Id { get; internal set; }

        public Exception Exception { get; internal set; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }

        public string Text { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
            => new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        internal static void Keep(Exception exception)
        {
            var report = new ErrorReport { Id = Guid.NewGuid().ToString("N"), Exception = exception };
            var dir = Environment.GetEnvironmentVariable("APPCENTER_CRASH_DIR") ?? Path.Combine(Path.GetTempPath(), "appcenter-crashes");
            Directory.CreateDirectory(dir);
            var text = new StringBuilder().AppendLine($"user: {AppCenter.UserId}").AppendLine(exception?.ToString());
            foreach (var a in GetErrorAttachments?.Invoke(report) ?? Enumerable.Empty<ErrorAttachmentLog>())
                text.AppendLine($"--- {a.FileName}").AppendLine(a.Text);
            File.WriteAllText(Path.Combine(dir, report.Id + ".txt"), text.ToString());
        }
    }
}
