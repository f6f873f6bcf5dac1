using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    public class FileStatusEventArgs : EventArgs
    {
        public FileStatusData FileStatusData;

        internal FileStatusEventArgs(CallbackData data)
        {
            FileStatusData = (FileStatusData)Marshal.PtrToStructure(data.Data.FileStatus, typeof(FileStatusData));
        }
    }
}
