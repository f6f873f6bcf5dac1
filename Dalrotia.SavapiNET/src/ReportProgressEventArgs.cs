using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    public class ReportProgressEventArgs : EventArgs
    {
        public ReportProgressData ReportProgressData;

        internal ReportProgressEventArgs(CallbackData data)
        {
            ReportProgressData = (ReportProgressData)Marshal.PtrToStructure(data.Data.ReportProgress, typeof(ReportProgressData));
        }
    }
}
