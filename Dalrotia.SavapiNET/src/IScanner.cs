/*
 * Shared contract for a single scanner and a pool of scanners, so callers can scan, abort and
 * subscribe to the scan callback reports the same way.
 */
using System;

namespace Dalrotia.SavapiNET
{
    public interface IScanner
    {
        event EventHandler<FileStatusEventArgs> OnReportFileStatus;
        event EventHandler<ErrorEventArgs> OnReportError;
        event EventHandler<PreScanEventArgs> OnPreScan;
        event EventHandler<OpenArchiveEventArgs> OnArchiveOpen;
        event EventHandler<ReportProgressEventArgs> OnReportProgress;
        event EventHandler<ReportContentEventArgs> OnReportContent;
        event EventHandler<ReportScanDetailsEventArgs> OnReportScanDetails;

        SavapiOptions Options { get; }

        /// <summary>
        /// The pool only queues the path and returns Success, so the status is a real scan result
        /// only from a single scanner.
        /// </summary>
        Status ScanFile(string filePath);

        void ScanDirectory(string directoryPath);

        void AbortScan();
    }
}
