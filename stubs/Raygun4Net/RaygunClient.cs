// Stand-in for Mindscape.Raygun4Net.RaygunClient. It sends nothing over a network: Send writes
// each report as one file into the crash-reports folder beside the program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Mindscape.Raygun4Net.Messages;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        private readonly string apiKey;

        public RaygunClient(string apiKey)
        {
            this.apiKey = apiKey;
        }

        public string ApplicationVersion { get; set; }

        public RaygunIdentifierMessage UserInfo { get; set; }

        public void Send(Exception exception, IList<string> tags, IDictionary userCustomData)
        {
            var report = new StringBuilder();
            report.AppendLine("ApiKey: " + apiKey);
            report.AppendLine("ApplicationVersion: " + ApplicationVersion);
            if (exception != null)
            {
                report.AppendLine("Exception: " + exception.GetType().FullName);
                report.AppendLine("Message: " + exception.Message);
                report.AppendLine("StackTrace: " + exception.StackTrace);
            }
            if (UserInfo != null)
            {
                report.AppendLine("User: " + UserInfo.Identifier);
                report.AppendLine("IsAnonymous: " + UserInfo.IsAnonymous);
                report.AppendLine("FullName: " + UserInfo.FullName);
                report.AppendLine("UUID: " + UserInfo.UUID);
            }
            report.AppendLine("Tags: " + (tags == null ? "" : string.Join(", ", tags)));
            if (userCustomData != null)
            {
                foreach (DictionaryEntry entry in userCustomData)
                {
                    report.AppendLine("CustomData." + entry.Key + ": " + entry.Value);
                }
            }

            var folder = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "crash-reports"));
            File.WriteAllText(Path.Combine(folder.FullName, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".txt"), report.ToString());
        }
    }
}
