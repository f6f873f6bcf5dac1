using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    // 0.9.1
    // PReportScanDetailsData = ^TReportScanDetailsData;
    // TReportScanDetailsData = record
    //   Flags: Cardinal;
    //   Type_: TScanReportDetailsTypes;
    //   Data: record
    //     case Integer of
    //       0: (AlerUrlData: PAlertUrlData);
    //       1: (RepairableData: PRepairableData);
    //     end;
    // end;
    public struct ReportScanDetailsData
    {
        /// <summary>
        /// Type tells which union member in Data holds a valid pointer.
        /// </summary>
        public uint Flags;
        public ScanReportDetailsTypes Type;
        public ScanDetailsData Data;

        /// <summary>
        /// Both pointers share offset 0 as in the native variant record, so only the member chosen
        /// by Type may be dereferenced.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct ScanDetailsData
        {
            /// <summary>
            /// Valid when Type is AlertUrl; points to a SAVAPI_alert_url_data record.
            /// </summary>
            [FieldOffset(  0)]
            public System.IntPtr AlerUrlData; // PAlertUrlData
            /// <summary>
            /// Valid when Type is Repairable; points to a SAVAPI_repairable_data record.
            /// </summary>
            [FieldOffset(0)]
            public System.IntPtr RepairableData; // PRepairableData
        }
    }
}
