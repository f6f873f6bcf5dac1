using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorData ErrorData;
        /// <summary>
        /// The managed exception behind the error; null for an error the engine reported.
        /// </summary>
        public Exception Exception;

        internal ErrorEventArgs(CallbackData data)
            : this((ErrorData)Marshal.PtrToStructure(data.Data.Error, typeof(ErrorData)), null)
        {
        }

        public ErrorEventArgs(ErrorData errorData, Exception exception)
        {
            ErrorData = errorData;
            Exception = exception;
        }
    }
}
