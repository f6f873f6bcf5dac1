using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    public class ReportScanDetailsEventArgs : EventArgs
    {
        public ReportScanDetailsData ReportScanDetailsData;
        /// <summary>
        /// The records behind ReportScanDetailsData are read while the callback runs, since their
        /// pointers die with it: AlertUrl and FileDetails for an alert URL, FileDetails and
        /// MalwareInfo for a repairable detection.
        /// </summary>
        public string AlertUrl;
        public FileDetails FileDetails;
        public MalwareInfo MalwareInfo;

        internal ReportScanDetailsEventArgs(CallbackData data)
        {
            ReportScanDetailsData = (ReportScanDetailsData)Marshal.PtrToStructure(data.Data.ReportScanDetails, typeof(ReportScanDetailsData));
            if (ReportScanDetailsData.Type == ScanReportDetailsTypes.AlertUrl)
            {
                var alertUrlData = (SAVAPI_alert_url_data)Marshal.PtrToStructure(ReportScanDetailsData.Data.AlerUrlData, typeof(SAVAPI_alert_url_data));
                AlertUrl = alertUrlData.alert_url;
                FileDetails = alertUrlData.file_info;
            }
            else if (ReportScanDetailsData.Type == ScanReportDetailsTypes.Repairable)
            {
                var repairableData = (SAVAPI_repairable_data)Marshal.PtrToStructure(ReportScanDetailsData.Data.RepairableData, typeof(SAVAPI_repairable_data));
                FileDetails = repairableData.file_info;
                MalwareInfo = repairableData.malware_info;
            }
        }
    }
}
