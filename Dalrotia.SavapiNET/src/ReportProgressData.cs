using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    // 0.9.1
    // function NotifyProgressReceived(Progress: Pointer): Integer; stdcall;
    public struct ReportProgressData
    {
        /// <summary>
        /// The message is marshaled as a UTF-16 string pointer, matching the native type.
        /// </summary>
        public uint Flags;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string /*Char16*/ Message;
    }
}
