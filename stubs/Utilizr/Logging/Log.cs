// Stand-in for Utilizr.Logging.Log of the outside library Utilizr: entries are kept in a buffer
// and written out to the configured file (standard error before BasicConfigure) on Flush, when
// the process exits, and at once for an error.
using System;
using System.IO;
using System.Text;

namespace Utilizr.Logging
{
    public enum LoggingLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    public static class Log
    {
        private static readonly object Sync = new object();
        private static TextWriter writer = Console.Error;
        private static string entryFormat = "{0:yyyy-MM-dd HH:mm:ss} : {1,10} : {2} : {3} : {4}";
        private static LoggingLevel minimumLevel = LoggingLevel.Debug;

        /// <summary>
        /// Writes the entries to fileName in format, whose fields are {Asctime}, {Category},
        /// {LevelName}, {Message} and {InterestingObjects}; entries below level are left out.
        /// </summary>
        public static void BasicConfigure(string fileName, string format, string dateFormat, LoggingLevel level, Encoding encoding)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            lock (Sync)
            {
                writer = new StreamWriter(fileName, true, encoding ?? new UTF8Encoding(false));
                entryFormat = format.Replace("{Asctime}", "{0:" + (dateFormat ?? "yyyy-MM-dd HH:mm:ss") + "}")
                    .Replace("{Category", "{1").Replace("{LevelName", "{2").Replace("{Message", "{3").Replace("{InterestingObjects", "{4");
                minimumLevel = level;
            }
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Flush();
        }

        public static void Exception(Exception exception)
        {
            Exception("", exception);
        }

        public static void Exception(string category, Exception exception)
        {
            Write(LoggingLevel.Error, category, exception == null ? "" : exception.Message, exception);
        }

        internal static void Write(LoggingLevel level, string category, string message, object interestingObjects)
        {
            lock (Sync)
            {
                if (level >= minimumLevel)
                {
                    writer.WriteLine(entryFormat, DateTime.Now, category, level.ToString().ToUpperInvariant(), message, interestingObjects);
                    // An error is written out at once, since the process may end before the next Flush.
                    if (level == LoggingLevel.Error)
                    {
                        writer.Flush();
                    }
                }
            }
        }

        internal static void Flush()
        {
            lock (Sync)
            {
                writer.Flush();
            }
        }
    }
}
