using System;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// These are the supported logging level by savapi
    /// </summary>
    public enum LoggingLevel : int
    {
        /// <summary>
        /// Implicit values 0 to 4. The order must follow the native log levels, so nothing may be
        /// inserted between them.
        /// </summary>
        Debug,
        Info,
        Warning,
        Alert,
        Error
    }

    /// <summary>
    /// This is the savapi function that's called in case of errors. The list of supported types are:
    /// </summary>
    public enum ErrorCategory : int
    {
        /// <summary>
        /// Implicit values 0 to 3. Generic is also the category the wrappers use for managed
        /// exceptions.
        /// </summary>
        Io,
        Scan,
        Unpack,
        Generic
    };

    /// <summary>
    /// This is the level of the savapi error
    /// </summary>
    public enum ErrorLevel : int
    {
        Error,           /// this is a fatal error
        Warning,         /// the file was processed but a non fatal error has occured
        Info             /// there is not enough information to make a scan decision on the object
    };

    /// <summary>
    /// Notification category
    /// </summary>
    public enum NotifyCategory : int
    {
        Repair,              /// callback that notifies if a file has been repaired
        Office,              /// callback that notifies if a file is infected by an office trojan
        OfficeMacro,         /// callback that notifies if a file is uninfected from an office trojan
        AlertUrl             /// callback that notifies an alert url. The details are given in the is_alert_url struct.
    }

    /// <summary>
    /// Global options used by several components.
    /// Can't be used with instance option functions
    /// </summary>
    internal enum GlobalOptions : int
    {
        /// <summary>
        /// These start at 3000, a range separate from the per-instance options.
        /// </summary>
        SAVAPI_OPTION_G_OA_EXTENSIONS_LIST = 3000,
        SAVAPI_OPTION_G_OA_EXCEPTED_FILES = 3001,
        SAVAPI_OPTION_G_OA_EXCEPTED_PROCESSES = 3002,
        SAVAPI_OPTION_G_OA_SCAN_AT_FILE_CHANGES = 3003,
        SAVAPI_OPTION_G_OA_SCAN_NETWORK_DRIVES = 3004,
        SAVAPI_OPTION_G_OA_CACHE_SCAN_NETWORK_DRIVES = 3005,
        SAVAPI_OPTION_G_OA_SCAN_TIMEOUT = 3006,
    };

    /// <summary>
    /// Define on access actions
    /// </summary>
    public enum OnAccessScan : int
    {
        Disabled = 0,
        Enabled = 1
    }

	/// <summary>
	/// Define engine reload behaviour.
	/// </summary>
	public enum EngineReloadHandling
	{
		/// <summary>
		/// After a reload, Automatic makes each Scanner recreate its instance before its next
		/// ScanFile. Manual leaves the existing instance in place.
		/// </summary>
		Automatic = 0,
		Manual = 1,
	}

    /// <summary>
    /// Cloud scan modes
    /// </summary>
    public enum ApcScanMode : int
    {
        /// <summary>
        /// Starts at 1, so zero is not a named mode.
        /// </summary>
        CheckOnly = 1,
        ModeFull = 2,
    }

    /// <summary>
    /// Types of callbacks that can be registered
    /// </summary>
    internal enum CallbackTypes : int
    {
        /// <summary>
        /// Passed as-is to native registration, so the numbers must not change. Values 1 and 2 are
        /// not bound here.
        /// </summary>
        FileStatusReport = 0,
        ErrorReport = 3,
        PreScan = 4,
        ArchiveOpen = 5,
        ProgressReport = 6,
        ContentReport = 7,
        ScanDetailsReport = 8,
        OnAccessFileResult = 9,
    }

    /// <summary>
    /// Heuristic detection levels
    /// </summary>
    public enum HeuristicDetectionLevels : int
    {
        Disable = 0,
        Lazy = 1,
        Normal = 2,
        High = 3,
    }
}
