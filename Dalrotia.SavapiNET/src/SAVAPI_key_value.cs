/*
 * Holds an id, a type number, and a value string that is marshalled as an ANSI C string.
 */
using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    internal struct SAVAPI_key_value
    {
        public UInt32 id;
        public UInt32 type;
        [MarshalAs(UnmanagedType.LPStr)]
        public string value;
    }
}
