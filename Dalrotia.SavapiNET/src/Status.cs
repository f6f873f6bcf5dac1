namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// These are the engine's numeric result codes, and 0 is the only success value.
    /// </summary>
    public enum Status
    {
        Success = 0,
        InvalidParameter = 1,
        AlreadyInitialized = 2,
        NotInitialized = 3,
        BufferTooSmall = 4,
        ConnectionModeNotSet = 5,
        HostnameNotSet = 6,
        NoMemory = 7,
        VdfNotFound = 8,
        VdfRead = 9,
        VdfCrc = 10,
        VdfVersion = 11,
        WrongEngine = 12,
        EngineNotFound = 13,
        SelfchkPatched = 14,
        SelfchkFileErr = 15,
        SelfchkFileCrc = 16,
        Keyfile = 17,
        Internal = 18,
        NotSupported = 19,
        ResultFileNotFound = 20,
        OptionNotSupported = 21,
        /// <summary>
        /// The HitMax codes report that an archive limit set through the options was reached, for
        /// recursion depth, extraction size, extraction ratio or file count.
        /// </summary>
        HitMaxRec = 22,
        HitMaxSize = 23,
        HitMaxRatio = 24,
        Encrypted = 25,
        Unsupported = 26,
        ProcError = 27,
        Incomplete = 28,
        Partial = 29,
        HitMaxCount = 30,
        Aborted = 31,
        Timeout = 32,
        FileOpen = 33,
        FileRead = 34,
        FileWrite = 35,
        InvalidValue = 36,
        ChdirFailed = 37,
        NotAbsolutePath = 38,
        DirNotExists = 39,
        Matched = 40,
        ConversionFailed = 41,
        ConnectionFailed = 42,
        ReceiveFailed = 43,
        SendFailed = 44,
        OptionValueInvalid = 45,
        RepairFailed = 46,
        FileCreate = 47,
        FileDelete = 48,
        FileClose = 49,
        Unknown = 50,
        PrefixSet = 51,
        PrefixGet = 52,
        InvalidQuery = 53,
        /// <summary>
        /// The Key codes report license key file problems.
        /// </summary>
        KeyNoKeyfile = 54,
        KeyAccessDenied = 55,
        KeyInvalidHeader = 56,
        KeyKeyfileVersion = 57,
        KeyNoLicense = 58,
        KeyFileInvalid = 59,
        KeyRecordInvalid = 60,
        KeyEvalVersion = 61,
        KeyDemoVersion = 62,
        KeyIllegalLicense = 63,
        KeyExpired = 64,
        KeyRead = 65,
        LicenseRestriction = 66,
        LoadingEngineModules = 67,
        Busy = 68,
        EncryptedMime = 69,
        NonAddressable = 70,
        MemoryLimit = 71,
        ProcIncompleteBlockRead = 72,
        ProcBadHeader = 73,
        ProcInvalidCompressedData = 74,
        ProcObsolete = 75,
        ProcBadFormat = 76,
        ProcHeaderCrc = 77,
        ProcDataCrc = 78,
        ProcFileCrc = 79,
        ProcBadTable = 80,
        ProcUnexpectedEof = 81,
        ProcArchiveHandle = 82,
        ProcNoFilesToExtract = 83,
        ProcCallback = 84,
        ProcTotalLoss = 85,
        /// <summary>
        /// The Apc codes come from cloud lookups.
        /// </summary>
        ApcError = 86,
        ApcConnection = 87,
        ApcNotSupported = 88,
        ApcTimeout = 89,
        ApcTemporarilyDisabled = 90,
        ApcIncomplete = 91,
        ApcNoLicense = 92,
        ApcAuthentication = 93,
        ApcAuthRetryLater = 94,
        ApcRandomId = 95,
        ApcNotInitialized = 96,
        ApcAlreadyInitialized = 97,
        ApcDisabled = 98,
        ApcTimeoutRestriction = 99,
        ApcUnknownCategory = 100,
        /// <summary>
        /// These values leave gaps, so code must not assume the codes are contiguous.
        /// </summary>
        UnsupportedCompression = 1000,
        /// <summary>
        /// Codes from 2000 upward belong to the on-access scanner.
        /// </summary>
        OANotInitialized = 2000, //!< error code: on access scanner is not initialized 						DarwinCore: RT_OA_NOT_INITIALIZED
        OAInitialized = 2001, //!< error code: on access scanner is already initialized 					DarwinCore: RT_OA_INITIALIZED
        OANoInstancesCreated = 2002, //!< error code: on access scanner has no instances defined 			DarwinCore: RT_OA_NO_INSTANCES_CREATED
        OAInstancesCreated = 2003, //!< error code: on access scanner isntance is already created 			DarwinCore: RT_OA_INSTANCES_CREATED
        OANoScanInProgress = 2004, //!< error code: on access scanner has no scan in process 				DarwinCore: RT_OA_NO_SCAN_IN_PROGRESS
        OAScanInProgress = 2005, //!< error code: on access scanner scan in process 						DarwinCore: RT_OA_SCAN_IN_PROGRESS
        OANoLicense = 2006, //!< error code: on access scanner (licence license) 							DarwinCore: RT_OA_NO_LICENSE
        OAError = 2007, //!< error code: on access popup error occured 									DarwinCore: RT_OA_ERROR
        OANoPrivileges = 2008, //!< error code: on access scanner not enough privileges 					DarwinCore: RT_OA_NO_PRIVILEGES
    }
}
