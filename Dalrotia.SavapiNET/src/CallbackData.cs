using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// This structure is the one that your callback will receive (every time it is called).
    /// It simply contains a reference to the relevant callback data and a field that indicates the
    /// type of callback that is aiming you. In this structure the user_data field is redundant
    /// with a member of the union: it is proposed for convenience.
    /// </summary>
    /// <remarks>WARNING: this structure must never be used directly. It is only used internaly, and the API may be
    /// subject to change on this structure without notice.</remarks>
    internal struct CallbackData
    {
        /// <summary>
        /// Indicates the type of callback being aimed
        /// </summary>
        internal CallbackTypes Type;

        /// <summary>
        /// Indicates the public SAVAPI library interface version
        /// </summary>
        internal UInt32 Version;

        /// <summary>
        /// Indicates additional informations
        /// </summary>
        internal UInt32 Flags;

        /// <summary>
        /// Reference to user specific data
        /// </summary>
        internal IntPtr UserData;

        /// <summary>
        /// The SAVAPI library will use the correct member depending on the type of callback
        /// </summary>
        internal SpecificData Data;

        /// <summary>
        /// Every field sits at offset 0, so they overlay like a C union and the struct is one
        /// pointer wide. Only the member matching CallbackData.Type holds a meaningful pointer; the
        /// others are the same bits under another name. SpecificData is the last field of
        /// CallbackData, which uses the default sequential layout. The fields before it must
        /// therefore keep their order and types to land at the native offsets.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct SpecificData
        {
            /// <summary>
            /// Reference to report prescan callback data structure
            /// </summary>
            [FieldOffset(0)]
            public IntPtr PreScan;

            /// <summary>
            /// Reference to report archive open callback data structure
            /// </summary>
            [FieldOffset(0)]
            public IntPtr ArchiveOpen;

            /// <summary>
            /// Reference to report file status data structure
            /// </summary>
            [FieldOffset(0)]
            public IntPtr FileStatus;

            /// <summary>
            /// Reference to report error data structure
            /// </summary>
            [FieldOffset(0)]
            public IntPtr Error;

            /// <summary>
            /// Reference to report progress
            /// </summary>
            [FieldOffset(0)]
            public IntPtr ReportProgress;

            /// <summary>
            /// Reference to report content
            /// </summary>
            [FieldOffset(0)]
            public IntPtr ReportContent;

            /// <summary>
            /// Reference to report scan details
            /// </summary>
            [FieldOffset(0)]
            public IntPtr ReportScanDetails;

            /// <summary>
            /// Reference to report on access request
            /// </summary>
            [FieldOffset(0)]
            public IntPtr OnAccessFileResult;

            /// <summary>
            /// Reference to private user data
            /// </summary>
            [FieldOffset(0)]
            public IntPtr PrivateData;
        }
    } 
}
