using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    //TIFrameUrlData = record
    //  Attribute: Cardinal;
    //  URLs: PChar16;
    //end;
    internal struct SAVAPI_iframe_url_data
    {
        /// <summary>
        /// The URL field is a UTF-16 string pointer in the native record.
        /// </summary>
        public uint attribute;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string /*Char16*/ url;
    }
}
