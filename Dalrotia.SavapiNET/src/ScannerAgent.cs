using System;
using System.Threading;
using Utilizr.Collections;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Scanner agent that handles queue job enumeration and scanning
    /// </summary>
    public class ScannerAgent : IDisposable
    {
        /// <summary>
        /// A job equal to this string ends the agent's loop instead of being scanned, so it must
        /// never equal a real path.
        /// </summary>
        public const string StopTag = "STOP#1EC6500B-1D3C-49C1-A5CF-4ED62C4BF78E";

        private readonly BlockingCollection<string> source;
        private readonly IScanner scanner;
        private readonly Action scanFinished;

        private Thread thread;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source">Reference to the scan jobs queue</param>
        /// <param name="scanner">Instance to the given scanner</param>
        /// <param name="scanFinished">Called after each job has been scanned</param>
        public ScannerAgent(BlockingCollection<string> source, IScanner scanner, Action scanFinished = null)
        {
            this.scanFinished = scanFinished;
            this.scanner = scanner;
            this.source = source;
        }

        /// <summary>
        /// Start agent thread
        /// </summary>
        public void Start()
        {
            thread = new Thread(() =>
            {
                while (true)
                {
                    // Take blocks until a job arrives. The thread exits only after taking StopTag.
                    var job = source.Take();
                    if (job == StopTag) // Poison pill / stop message
                        break;
                    scanner.ScanFile(job);
                    scanFinished?.Invoke();
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Reference to the inner scanner instance the agent is using
        /// </summary>
        public IScanner Scanner
        {
            get { return scanner; }
        }

        public void Dispose()
        {
            // Requires Start to have run. Returns only once this agent has taken a StopTag.
            thread.Join();
        }
    }
}
