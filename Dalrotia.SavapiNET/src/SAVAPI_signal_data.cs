/*
 * Pairs a signal identifier with an untyped pointer to signal-specific data.
 */
using System;

namespace Dalrotia.SavapiNET
{
    internal struct SAVAPI_signal_data
    {
        public uint signal_id;
        public /*Pointer*/ System.IntPtr signal_data;
    }
}
