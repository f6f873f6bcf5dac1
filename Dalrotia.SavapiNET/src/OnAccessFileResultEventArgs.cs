using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    public class OnAccessFileResultEventArgs : EventArgs
    {
        public OnAccessFileResult OnAccessFileResult;
        /// <summary>
        /// The verdict returned to the on-access scanner for this file.
        /// </summary>
        public SAVAPI_OA_SCAN_RESULT ActionToTake;

        internal OnAccessFileResultEventArgs(CallbackData data)
        {
            OnAccessFileResult = (OnAccessFileResult)Marshal.PtrToStructure(data.Data.OnAccessFileResult, typeof(OnAccessFileResult));
        }
    }
}
