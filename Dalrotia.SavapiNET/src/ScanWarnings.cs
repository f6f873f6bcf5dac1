using System.Runtime;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// These are bit flags that can be combined; each one takes its own bit.
    /// </summary>
    public enum ScanWarnings
    {
        Damaged = 0x1,
        OleDamaged = 0x2,
        Suspicious = 0x4,
        ProgressAbort = 0x8,
        HeaderMalformed = 0x10,             //0x10 = Header Malformed -> Warning flag for parallel Macro-Analysis
        /// <summary>
        /// Three separate bits mark archive bomb conditions, so more than one can be set for the
        /// same file.
        /// </summary>
        PotentialArchiveBomb = 0x20,        //0x20 = Archive Bomb     -> Warning flag for Archive Bomb detection
        RatioExceeded = 0x40,               //0x40 = Archive Bomb     -> Warning flag for Archive Bomb detection
        MaxExtracted = 0x80                 //0x80 = Archive Bomb     -> Warning flag for Archive Bomb detection
    }
}
