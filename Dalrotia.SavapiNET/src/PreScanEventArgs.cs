using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    public class PreScanEventArgs : EventArgs
    {
        public PreScanData PreScanData;
        /// <summary>
        /// Set to true to skip this object.
        /// </summary>
        public bool Cancel;

        internal PreScanEventArgs(CallbackData data)
        {
            PreScanData = (PreScanData)Marshal.PtrToStructure(data.Data.PreScan, typeof(PreScanData));
        }
    }
}
