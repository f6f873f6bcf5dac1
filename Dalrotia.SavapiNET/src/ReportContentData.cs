/*
 * Describes one reported content item: flag bits, a content type, file details, and type-specific
 * data held in an overlaid union.
 */
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    // 0.9.1
    // function NotifyContentReceived(Content: Pointer): Integer; stdcall;
    public struct ReportContentData
    {
        public uint Flags;
        public ReportContentType Type;
        public FileDetails FileDetails;
        public ContentData Data;

        /// <summary>
        /// Explicit layout places every member at offset zero, so all members share the same
        /// storage, as in a C union.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct ContentData
        {
            /// <summary>
            /// This is a raw pointer to a UTF-16 string, so no string is marshalled automatically.
            /// </summary>
            [FieldOffset(  0)]
            public /*Char16*/System.IntPtr IFrameUrl;
        }
    }
}
