using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    // 0.9.1
    //  TInstanceInit = record
    //    Flags: Cardinal;
    //    ConnectionTimeout: Cardinal;
    //    HostName: PChar16;
    //    Port: Cardinal;
    //    ScanTimeout: Cardinal;
    //    GetTimeout: Cardinal;
    //    SetTimeout: Cardinal;
    //    Username: PChar16;
    //    Password: PChar16;
    //  end;
    internal struct SAVAPI_instance_init
    {
        /// <summary>
        /// The field order and widths follow TInstanceInit, and all numeric fields are 32-bit
        /// unsigned values.
        /// </summary>
        public uint flags;
        public uint connection_timeout;
        /// <summary>
        /// The strings are marshaled as UTF-16 pointers, matching the PChar16 fields.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string /*Char16*/ host_name;
        public uint port;
        public uint scan_timeout;
        public uint get_timeout;
        public uint set_timeout;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string /*Char16*/ username;
        /// <summary>
        /// The password crosses the boundary as plain UTF-16 text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string /*Char16*/ password;
    }
}
