using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    public class OpenArchiveEventArgs : EventArgs
    {
        public OpenArchiveData OpenArchiveData;
        /// <summary>
        /// Set to true to leave this archive unopened.
        /// </summary>
        public bool Cancel;

        internal OpenArchiveEventArgs(CallbackData data)
        {
            OpenArchiveData = (OpenArchiveData)Marshal.PtrToStructure(data.Data.ArchiveOpen, typeof(OpenArchiveData));
        }
    }
}
