/*
 * Tags which kind of detail a ReportScanDetailsData carries in its Type field.
 */
namespace Dalrotia.SavapiNET
{
    public enum ScanReportDetailsTypes
    {
        ContentIFrame = 0,
        AlertUrl = 1,
        Repairable = 2
    }
}
