/*
 * Sequential scan outcome codes 0 to 4; they are not bit flags.
 */
namespace Dalrotia.SavapiNET
{
    public enum ScanStatus
    {
        Clean = 0,
        Infected = 1,
        Suspicious = 2,
        Error = 3,
        Finished = 4
    }
}
