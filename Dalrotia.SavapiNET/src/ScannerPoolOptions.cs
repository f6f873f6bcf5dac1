/*
 * Presents one options object over every scanner in a pool: reads come from the first scanner and
 * writes go to all of them, so the base gets a zero handle.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SavapiNET
{
    public class ScannerPoolOptions : SavapiOptions
    {
        private List<SavapiOptions> scannerOptions;

        public ScannerPoolOptions(List<SavapiOptions> scannerOptions)
            : base(IntPtr.Zero)
        {
            this.scannerOptions = scannerOptions;
        }

        internal override string SavapiGetString(Options option, uint initialBufferSize)
        {
            // A missing or empty list throws ArgumentException instead of failing on the index
            // below.
            if (scannerOptions == null || scannerOptions.Count == 0)
            {
                throw new ArgumentException();
            }

            // Only the first scanner is read, which matches the others as long as values are set
            // through this object.
            return scannerOptions[0].SavapiGetString(option, initialBufferSize);
        }

        internal override void SavapiSetString(Options option, string value)
        {
            if (scannerOptions == null || scannerOptions.Count == 0)
            {
                throw new ArgumentException();
            }

            scannerOptions.ForEach(o => o.SavapiSetString(option, value));
        }
    }
}
