using System;
using System.Runtime.InteropServices;

namespace Dalrotia.SavapiNET
{
    #region Initialization structures

    /// <summary>
    /// Field order and types must match the native struct exactly. String fields marshal as
    /// pointers to UTF-16 strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct GlobalInitProperties
    {
        /// <summary>
        /// Both version numbers must be those of the header these bindings were written against.
        /// </summary>
        public UInt32 ApiMajorVersion;      /**< the SAVAPI library is compatible with a savapi.h header. The value must be passed to the SAVAPI library  */
        public UInt32 ApiMinorVersion;      /**< the SAVAPI library is compatible with a savapi.h header. The value must be passed to the SAVAPI library  */
        public UInt32 ProgramType;          /**< the SAVAPI library only supports the hard-coded value 1 for SAVAPI the UI client */
        [MarshalAs(UnmanagedType.LPWStr)]
        public String EngineDirectoryPath;  /**< the SAVAPI library scan engine, the client executable and the license file must be in here */
        [MarshalAs(UnmanagedType.LPWStr)]
        public String VdfDirectoryPath;     /**< the SAVAPI library vdf directory path */
        [MarshalAs(UnmanagedType.LPWStr)]
        public String AvDllDirpath;         /**< the SAVAPI library av directory path if using an optionnal avui dll */
        [MarshalAs(UnmanagedType.LPWStr)]
        public String KeyFileName;          /**< key file name and path if not a default location is used */
    };

    #endregion Initialization structures

    #region ApcStructures

    /// <summary>
    /// Same layout rule as above. Proxy alone is marshalled as an 8-bit ANSI string, unlike the
    /// other paths. ScanMode marshals as a 32-bit int, and since ApcScanMode starts at 1, a zeroed
    /// struct holds no named mode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ApcInitData
    {
        /*! Path to apc certificate file */
        [MarshalAs(UnmanagedType.LPWStr)]
        public String CertificatePath;

        /*! Temporary directory used by the SAVAPI library to load cloud scan results */
        [MarshalAs(UnmanagedType.LPWStr)]
        public String TempDirectory;

        /*! Path to the cloud library to use */
        [MarshalAs(UnmanagedType.LPWStr)]
        public String LibraryPath;

        /*! Cloud scan mode */
        public ApcScanMode ScanMode;

        /*! Size of the cloud cache (in number of entries) */
        public UInt32 CacheSize;

        /*! Boolean for cache dump activation */
        public UInt32 EnableDumpCacheFile;

        /*! The directory where the cache will be dumped */
        [MarshalAs(UnmanagedType.LPWStr)]
        public String CacheDumpFilePath;

        /*! Number of retries between when the circuit breaker defines a blackout period */
        public UInt32 BlackoutRetries;

        /*! The time in seconds during which the apc will be disable after a blackout retries number of attempts were unsuccessful */
        public UInt32 BlackoutTimeout;

        /*! Define the <http://proxy:port> proxy to use for Http requests. */
        [MarshalAs(UnmanagedType.LPStr)]
        public String Proxy;
    };

    #endregion ApcStructures
}
