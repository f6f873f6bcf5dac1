/*
 * Sequential layouts for on-access setup: a native instance handle paired with its managed
 * scanner, and two unsigned 32-bit setup values, a thread count and a pending time.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    #region OnAccessStructures

    [StructLayout(LayoutKind.Sequential)]
    internal struct OnAccessPtrScanners
    {
        /// PVOID->HANDLE->void*
        public IntPtr savapi_fd;
        /// PVOID
        public Scanner scanner;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct OnAccessInitData
    {
        /// unsigned int[32-bit]
        public uint threadsNumber;
        /// unsigned int[32-bit]
        public uint scmPendingTime;
    }

    #endregion OnAccessStructures
}
