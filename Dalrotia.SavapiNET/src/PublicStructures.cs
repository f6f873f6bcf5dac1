using System;
using System.Runtime.InteropServices;
using Utilizr.Logging;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// This structure contains detailed informations about the error.
    /// </summary>
    public struct ErrorData
    {
        /// <summary>
        /// This structure holds some details about the file that trigerred the error. This field can be NULL.
        /// </summary>
        public FileDetails FileDetails;

        /// <summary>
        /// This is the error category
        /// </summary>
        public ErrorCategory Category;

        /// <summary>
        /// This is the error level
        /// </summary>
        public ErrorLevel ErrorLevel;

        /// <summary>
        /// This contains a precise 32 bits value of the error. This field can be 0.
        /// </summary>
        public Int32 Code;

        /// <summary>
        /// This points to information specific to the error. In the current version, this is an uint that holds
        /// the necessary bytes (e.g. 7680) this file unpacked in memory before savapi finally aborted the
        /// file processing because it was unpacked at more than the maximum memory size allowed.
        /// </summary>
        public IntPtr Options;
    }

    /// <summary>
    /// This structure contains FileStatus callback data.
    /// </summary>
    public struct FileStatusData
    {
        /// <summary>
        /// Flags that should help the client to decide whether to display or hide the next entry
        /// </summary>
        public Flags Flags;

        /// <summary>
        /// Answer returned by the scan module
        /// </summary>
        public ScanStatus ScanAnswer;

        /// <summary>
        /// File details
        /// </summary>
        public FileDetails FileDetails;

        /// <summary>
        /// Malware info
        /// </summary>
        public MalwareInfo MalwareInfo;
        
        /// <summary>
        /// Scan warnings
        /// </summary>
        public ScanWarnings ScanWarning;

        /// <summary>
        /// Additional scan informations
        /// </summary>
        public ScanInfo ScanInfo;
    }

    /// <summary>
    /// Maware informations
    /// </summary>
    public struct MalwareInfo
    {
        /// <summary>
        /// The name of the detected object. This is a variation name, not a family name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String Name;

        /// <summary>
        /// The objects category. See also the SAVAPI_detection_category enum
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String Type;

        /// <summary>
        /// The detail message issued by the detection module. May also contain stuff like:
        /// (...) "SATAN, a security scanner, (USA). SATAN is a classical case of a potentially harmful program. SATAN was originally introduced as a tool for network administrators (...)
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String Message;

        /// <summary>
        /// Not used, always empty
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String AppFlags;

        /// <summary>
        /// Removable flags
        /// </summary>
        public UInt32 Removable;

        /// <summary>
        /// Strict flags
        /// </summary>
        public UInt16 Strict;
    }

    /// <summary>
    /// This structure gathers some details about a file that is part of an on-access process.
    /// </summary>
    public struct OnAccessFileResult
    {
        /// <summary>
        /// path of the infected file
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String Filename;

        /// <summary>
        /// process Id which tries to access the infected file
        /// </summary>
        public UInt32 Pid;

        /// <summary>
        /// optional session Id which tries to access the infected file, if it is relvant (in server context)
        /// </summary>
        public String Sid;

        /// <summary>
        /// buffer length which is set in above Sid member. If the length is equal to 0, the Sid value is not relevant.
        /// </summary>
        public UInt64 SidLen;
    }

    /// <summary>
    /// This structure contains detectable variation specific data.
    /// </summary>
    public enum DetectionCategory
    {
        /// <summary>
        /// adware -> advertising spy
        /// </summary>
        AdvertisingSpy = 1,

        /// <summary>
        /// -> ApplicationOfDubiousOrigin
        /// </summary>
        ApplicationOfDubiousOrigin = 2,

        /// <summary>
        /// -> BackdoorControlSoftware
        /// </summary>
        BackdoorControlSoftware = 3,

        /// <summary>
        /// -> Dialer
        /// </summary>
        Dialer = 4,

        /// <summary>
        /// -> Game
        /// </summary>
        Game = 5,

        /// <summary>
        /// -> HiddenExtension
        /// </summary>
        HiddenExtension = 6,

        /// <summary>
        /// -> JokeProgram
        /// </summary>
        JokeProgram = 7,

        /// <summary>
        /// -> Compression
        /// </summary>
        Compression = 8,

        /// <summary>
        /// mainly internet banking trojan
        /// </summary>
        Phishing = 9,

        /// <summary>
        /// -> SecurityViolation
        /// </summary>
        SecurityViolation = 10,

        /// <summary>
        /// adware -> adwertisement
        /// </summary>
        Adwertisement = 11,

        /// <summary>
        /// Potential Fraudulent Software SPR category PFS
        /// </summary>
        PotentialFraudulentSoftware = 12
    }

    /// <summary>
    /// This structure is used to report objects found in the pre-scan phase.
    /// </summary>
    [Flags]
    public enum FileType
    {
        /// <summary>
        /// an archive object has been found which contains other objects
        /// </summary>
        Archive = 1,

        /// <summary>
        /// an object that is contained in an archive
        /// </summary>
        InArchive = 2,

        /// <summary>
        /// a regular file (neither archive nor contained in an archive)
        /// </summary>
        Regular = 4     
    }
    
    /// <summary>
    /// This structure contains additional information to eventually complete the other fields.
    /// </summary>
    public enum Flags 
    {   
        /// <summary>
        /// The current object is the lastly scanned one. If this flag is specified, the user interface
        /// can immediately display what is reported in other members of this structure data.
        /// </summary>
        LastFileNameDefault = 0x00000001
    }
    
    /// <summary>
    /// This structure contains information about the file that was already found to be an archive.
    /// </summary>
    public struct OpenArchiveData
    {
        /// <summary>
        /// All flags will be reset to zero
        /// </summary>
        public Flags Flags;

        /// <summary>
        /// File details
        /// </summary>
        public FileDetails FileDetails;
    }
    
    /// <summary>
    /// This structure is the basic element for many of the savapi callbacks.
    /// </summary>
    public struct FileDetails
    {
        /// <summary>
        /// Contains the name of the file found in file search mode, scanned file in scan mode or opened archive in
        /// archive open mode
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public String Name;

        /// <summary>
        /// Indicates the file type
        /// </summary>
        public FileType Type;

        /// <summary>
        /// Indicates the object nesting level, 0 for regular file and archives
        /// </summary>
        public UInt32 Level;
    }
}
