/*
 * Bit flags describing scanned content; each value is a distinct power of two, so they can be
 * combined.
 */
using System.Runtime;

namespace Dalrotia.SavapiNET
{
    public enum ScanInfo
    {
        OleFile = 0x1,
        Template = 0x2,
        MacrosPresent = 0x4,
        AllMacrosDeleted = 0x8,
        OleEncrypted = 0x10,
        ActiveContentPresent = 0x20,
        MailBox = 0x40
    }
}
