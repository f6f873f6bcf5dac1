using System;
using System.IO;

namespace Dalrotia.SavapiNET.Example
{
    /// <summary>
    /// Scans each file or directory named on the command line and prints one line per result.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Savapi.Initialize(1);
            try
            {
                using (var scanner = Savapi.CreateScanner())
                {
                    scanner.OnReportFileStatus += (sender, e) => Console.WriteLine("{0}: {1}", e.FileStatusData.FileDetails.Name,
                        e.FileStatusData.ScanAnswer == ScanStatus.Infected ? e.FileStatusData.MalwareInfo.Name : "clean");
                    scanner.OnReportError += (sender, e) => Console.WriteLine("{0}: error {1}", e.ErrorData.FileDetails.Name,
                        e.Exception != null ? e.Exception.Message : e.ErrorData.Category + " " + e.ErrorData.Code);
                    foreach (var path in args)
                    {
                        if (Directory.Exists(path))
                        {
                            scanner.ScanDirectory(path);
                        }
                        else
                        {
                            scanner.ScanFile(path);
                        }
                    }
                }
            }
            finally
            {
                Savapi.Uninitialize();
            }
        }
    }
}
