using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    //  TAlertUrlData = record
    //    AlertUrl: PChar16;
    //    FileInfo: TFileDetails;
    //  end;
    //  PAlertUrlData = ^TAlertUrlData;
    internal struct SAVAPI_alert_url_data
    {
        /// <summary>
        /// The URL is UTF-16, matching the PChar16 field in the native record.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string /*Char16*/ alert_url;
        public FileDetails file_info;
    }
}
