using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Utilizr.Collections;
using Log = Utilizr.Logging.Log;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Runs a fixed set of agents, each with its own scanner, over one bounded job queue. Results
    /// reach callers only through the forwarded events.
    /// </summary>
    public sealed class ScannerPool : IScanner, IDisposable
    {
        private readonly BlockingCollection<string> scanJobs;
        private readonly SavapiOptions options;
        private readonly FileSystemEnumerator fileSystemEnumerator;
        private bool abortScan;
        /// <summary>
        /// Paths queued and not yet scanned to the end, including one that an agent has taken but
        /// not started yet.
        /// </summary>
        private int unfinishedScans;
        private List<ScannerAgent> scanAgents = new List<ScannerAgent>();

        #region Event Handling

        /// <summary>
        /// The empty handlers let the forwarding lambdas invoke these events without a null check.
        /// </summary>
        public event EventHandler<FileStatusEventArgs> OnReportFileStatus = delegate { };
        public event EventHandler<ErrorEventArgs> OnReportError = delegate { };
        public event EventHandler<PreScanEventArgs> OnPreScan = delegate { };
        public event EventHandler<OpenArchiveEventArgs> OnArchiveOpen = delegate { };
        public event EventHandler<ReportProgressEventArgs> OnReportProgress = delegate { };
        public event EventHandler<ReportContentEventArgs> OnReportContent = delegate { };
        public event EventHandler<ReportScanDetailsEventArgs> OnReportScanDetails = delegate { };

        #endregion


        /// <summary>
        ///  Creates a scanner pool with <paramref name="instanceCount"/> number of scanners in it.
        /// </summary>
        /// <param name="instanceCount">Number of scanner agents</param>
        public ScannerPool(int instanceCount)
            : this(instanceCount, Savapi.CreateScanner)
        {
        }

        /// <summary>
        /// Creates a scanner pool with the specified scanner factory method used to create the scanners.
        /// </summary>
        /// <param name="instanceCount">Number of scanner agents</param>
        /// <param name="scannerFactory">A Func that is used to create new scanners</param>
        public ScannerPool(int instanceCount, Func<IScanner> scannerFactory)
        {
            fileSystemEnumerator = new FileSystemEnumerator();
            // Capacity is twice the agent count; for example, 4 agents allow 8 pending paths. This
            // bounds how many paths wait in the queue at once.
            scanJobs = new BlockingCollection<string>(instanceCount*2);

            for (var i = 0; i < instanceCount; i++)
            {
                var scanAgent = new ScannerAgent(scanJobs, scannerFactory(), () => Interlocked.Decrement(ref unfinishedScans));
                scanAgents.Add(scanAgent);

                // The sender passed on is the individual scanner, not the pool.
                scanAgent.Scanner.OnReportFileStatus += (sender, args) => OnReportFileStatus(sender, args);
                scanAgent.Scanner.OnReportError += (sender, args) => OnReportError(sender, args);
                scanAgent.Scanner.OnPreScan += (sender, args) => OnPreScan(sender, args);
                scanAgent.Scanner.OnArchiveOpen += (sender, args) => OnArchiveOpen(sender, args);
                scanAgent.Scanner.OnReportProgress += (sender, args) => OnReportProgress(sender, args);
                scanAgent.Scanner.OnReportContent += (sender, args) => OnReportContent(sender, args);
                scanAgent.Scanner.OnReportScanDetails += (sender, args) => OnReportScanDetails(sender, args);
            }

            var scannerOptions = new List<SavapiOptions>();
            scanAgents.ForEach(scanAgent => scannerOptions.Add(scanAgent.Scanner.Options));
            // Reads of the pool's options come from the first scanner; writes go to every scanner.
            options = new ScannerPoolOptions(scannerOptions);

            scanAgents.ForEach(scanAgent => scanAgent.Start());
        }

        public SavapiOptions Options
        {
            get { return options; }
        }

        /// <summary>
        /// Schedules a single file scan job in the queue
        /// </summary>
        /// <param name="filePath">Path of file that needs to be scanned</param>
        public Status ScanFile(string filePath)
        {
            // Success only means the path was queued, or skipped after an abort; it is not the
            // scan result. Clearing the flag afterwards limits an abort to the call in progress.
            var result = ScanFileWithAbort(filePath);
            abortScan = false;
            return result;
        }

        /// <summary>
        /// Schedules all files in directory and subdirectories to be scanned in the queue.
        /// Blocks until all scans are complete
        /// </summary>
        /// <param name="directoryPath">Path to directory that needs to be scanned</param>
        public void ScanDirectory(string directoryPath)
        {
            // Enumeration returns once every path has been queued, and the wait below covers the
            // scans still running. Paths reached after AbortScan are skipped.
            fileSystemEnumerator.Enumerate(directoryPath, file => ScanFileWithAbort(file), ReportException);
            
            abortScan = false;
            WaitUntilAgentsFinished();
        }

        /// <summary>
        /// Enqueues a scan job to be scanned by any available agent
        /// </summary>
        /// <param name="filePath">Path to file that should be scanned</param>
        public void EnqueueScan(string filePath)
        {
            Interlocked.Increment(ref unfinishedScans);
            scanJobs.Add(filePath);
        }

        /// <summary>
        /// Signals all agents to abort scanning. Clears queue.
        /// </summary>
        public void AbortScan()
        {
            // The flag is set first so a concurrent enumeration stops queueing. Then each native
            // scan is aborted, and then pending paths are discarded.
            abortScan = true;
            foreach (ScannerAgent scanAgent in scanAgents)
            {
                scanAgent.Scanner.AbortScan();
            }
            //empty the scanJobs queue
            while (scanJobs.TryTake(out _))
            {
                Interlocked.Decrement(ref unfinishedScans);
            }
        }


        /// <summary>
        /// Reference to the scanner agents collection
        /// </summary>
        internal List<ScannerAgent> ScanAgents
        {
            get { return scanAgents; }
        }


        /// <summary>
        /// Clean up (Dispose) all agents in the agent list
        /// </summary>
        public void Dispose()
        {
            for (var i = 0; i < scanAgents.Count; i++)
            {
                // Exactly one StopTag is posted per agent. Each agent exits after taking one, so
                // posting fewer would leave Join waiting.
                scanJobs.Add(ScannerAgent.StopTag);   //Post a stop job for each of the scanners, so that all scan agents can give up waiting for a job.
            }

            scanAgents.ForEach(scanAgent => scanAgent.Dispose());
        }


        /// <summary>
        /// Returns true if all agent's scanner instances are not scanning
        /// </summary>
        private bool AgentsFinished()
        {
            // Every agent's scanner must be a Scanner; any other IScanner returned by the factory
            // fails this cast.
            return scanAgents.All(scanAgent => !((Scanner)scanAgent.Scanner).IsScanning());
        }

        /// <summary>
        /// Blocks untill all work is finished
        /// </summary>
        private void WaitUntilAgentsFinished()
        {
            do
            {
                // Polls every 100 ms until nothing is queued, taken and unfinished, or mid-scan.
                if (scanJobs.Count == 0 && AgentsFinished() && Volatile.Read(ref unfinishedScans) == 0)
                    break;
                System.Threading.Thread.Sleep(100);
            } while (true);
        }

        private Status ScanFileWithAbort(string filePath)
        {
            if (!abortScan)
            {
                EnqueueScan(filePath);
            }
            // Always Success, whether or not the path was queued.
            return Status.Success;
        }

        private void ReportException(Exception ex)
        {
            OnReportError.SafeInvoke(this, new ErrorEventArgs(new ErrorData() { Category = ErrorCategory.Generic, ErrorLevel = ErrorLevel.Error }, ex));
        }
    }
}
