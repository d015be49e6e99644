// Stand-in for Microsoft.AppCenter (+ .Analytics, .Crashes): nothing is sent anywhere; the start, the user
// confirmation, tracked errors and crashes are written as lines to appcenter.log in the device folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// Start records each service type once in Services. The Crashes methods check that list, so
    /// they log nothing until Crashes is started. Starting Crashes also sends the domain's
    /// unhandled exceptions to Crash, which logs them at once with the names of the files
    /// GetErrorAttachments returns.
    /// </summary>
    public static class AppCenter
    {
        internal static readonly List<Type> Services = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            foreach (Type service in services.Where(s => !Services.Contains(s)))
            {
                Services.Add(service);
                if (service == typeof(Crashes.Crashes))
                    AppDomain.CurrentDomain.UnhandledException += (s, e) => Crashes.Crashes.Crash(e.ExceptionObject as Exception);
            }
            Log("Start " + appSecret + " " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static void Log(string line)
        {
            File.AppendAllText(Path.Combine(Headless.Phone.Folder, "appcenter.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + line + Environment.NewLine);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Empty here, unlike the library's Analytics, which offers TrackEvent.
    /// </summary>
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend
    }

    public class ErrorReport
    {
        public Exception Exception { get; set; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; set; }
        public string Text { get; set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text, FileName = fileName };
        }
    }

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public class Crashes
    {
        /// <summary>Asked for the attachments of a crash report.</summary>
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        static bool Started => AppCenter.Services.Contains(typeof(Crashes));

        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
            if (Started)
                AppCenter.Log("UserConfirmation " + userConfirmation);
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            if (Started)
                AppCenter.Log("TrackError " + Describe(exception) + Properties(properties) + Files(attachments));
        }

        internal static void Crash(Exception exception)
        {
            IEnumerable<ErrorAttachmentLog> attachments = GetErrorAttachments?.Invoke(new ErrorReport { Exception = exception });
            AppCenter.Log("Crash " + Describe(exception) + Files(attachments));
        }

        static string Describe(Exception exception)
        {
            return exception == null ? "(null)" : exception.GetType().FullName + ": " + exception.Message.Replace('\n', ' ');
        }

        static string Properties(IDictionary<string, string> properties)
        {
            return properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)) + "}";
        }

        static string Files(IEnumerable<ErrorAttachmentLog> attachments)
        {
            return attachments == null || !attachments.Any() ? "" : " attachments: " + string.Join(", ", attachments.Select(a => a.FileName));
        }
    }
}
