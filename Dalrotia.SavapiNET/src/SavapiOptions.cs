using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Holds all avaliable options provided by savapi. You can modify every parameter
    /// by using the appropriate methods. In most cases the following get specializations
    /// should be used to fine-tune a scan. In most cases, like scanning a mailbox, used for example when
    /// developing an Savapi wrapper for Outlook, there are already optimized default parameters set.
    /// Therefore, in most cases its sufficient to only change the directory for temporary files using
    /// <see cref="TempDirectory"/>.
    /// </summary>
    /// <example>
    /// This example shows how you set a temp directory for savapi to scan email boxes and compressed data,
    /// and also change some properties of savapi.
    /// <code>
    /// using Dalrotia.SavapiNET;
    /// 
    /// Savapi.Initialize(productId);
    /// 
    /// using (var scanner = Savapi.CreateScanner())
    /// {
    ///     scanner.Options.TempDirectory = "C:\\TEMP";
    ///     scanner.Options.HeuristicMacroDetection = true;
    ///     scanner.Options.HeuristicLevel = HeuristicDetectionLevels.High;
    ///     scanner.EnableAllCategories();
    ///     scanner.ScanFile(args[0]); // Contains path to the file to scan
    /// }
    /// 
    /// Savapi.Uninitialize();
    /// </code>
    /// </example>
    public class SavapiOptions
    {
        /// <summary>
        /// Creates a new instance which holds all savapi options
        /// </summary>
        /// <param name="savapiInstance">
        /// This is the native savapi interface
        /// </param>
        internal SavapiOptions(IntPtr savapiInstance)
        {
            this.savapiInstance = savapiInstance;
            // This records every successful set, so the values can be applied again to a new
            // native instance after an engine reload.
            modifiedOptions = new Dictionary<Options, string>();
        }

        // Native interface
        private IntPtr savapiInstance;
        /// <summary>
        /// There is one entry per option, and later sets overwrite earlier ones.
        /// </summary>
        private readonly Dictionary<Options, string> modifiedOptions;

        /// <summary>
        /// Reloads the native savapi instance and restores all modified options
        /// </summary>
        public void Reload(IntPtr newSavapiInstance)
        {
            savapiInstance = newSavapiInstance;
            // Replaying goes through SavapiSetString, which rewrites the same keys; ToList takes a
            // snapshot first, so the dictionary is not modified while it is being enumerated.
            modifiedOptions.ToList().ForEach(pair => SavapiSetString(pair.Key, pair.Value));
        }

        /// <summary>
        /// Determines whether archives will be scanned or not. Archives will be scanned per default.
        /// </summary>
        public bool ScanArchive
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_ARCHIVE_SCAN); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_ARCHIVE_SCAN, value); }
        }

        /// <summary>
        /// Control the maximum unpacked archive size in bytes. An object will recieve a INVALID_ARCHIVE warning if the size of the
        /// unpacked archive exceeds the limit. This prevents packed bombs from being able to
        /// consume all available memory/diskspace.
        /// </summary>
        public uint ArchiveMaxSize
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_SIZE); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_SIZE, value); }
        }

        /// <summary>
        /// Control the maximum unpacking depth. An object will recieve an INVALID_ARCHIVE warning if the level of recursion
        /// exceeds the limit. This prevents packed bombs (like 42.zip) from being able to
        /// consume all avaliable memory/diskspace
        /// </summary>
        public uint ArchiveMaxRecursion
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_REC); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_REC, value); }
        }

        /// <summary>
        /// Control the maximum unpacked size to packed size ratio. An object will get an INVALID_ARCHIVE
        /// warning if the resulting ratio exceeds the limit. This prevents
        /// packed bombs from being able to eat all avaliable memory/diskspace.
        /// </summary>
        public uint ArchiveMaxRatio
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_RATIO); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_RATIO, value); }
        }

        /// <summary>
        /// Control the maximum files unpacked per archive. An object will receive a RECS_EXCEEDED
        /// warning if the resulting number of files in the archive exceeds the limit.
        /// This prevents packed bombs from being able to consume all available memory/diskspace.
        /// </summary>
        public uint ArchiveMaxCount
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_COUNT); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_ARCHIVE_MAX_COUNT, value); }
        }

        /// <summary>
        /// Determines if savapi shall detect encryption of mime containers
        /// </summary>
        public bool ReportEncryptedMime
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_REPORT_ENCRYPTED_MIME); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_REPORT_ENCRYPTED_MIME, value); }
        }

        /// <summary>
        /// Activate mailbox scanning. Must be TRUE if you are going to scan Microsoft Outlook PST files.
        /// </summary>
        public bool MailboxScan
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_MAILBOX_SCAN); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_MAILBOX_SCAN, value); }
        }

        /// <summary>
        /// Determines if savapi shall detect VBA macros in Microsoft Office 
        /// documents and categorize them as potentially unwanted programms
        /// </summary>
        public bool HeuristicMacroDetection
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_HEUR_MACRO); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_HEUR_MACRO, value); }
        }

        /// <summary>
        /// Describes the level for heuristics
        /// </summary>
        public HeuristicDetectionLevels HeuristicLevel
        {
            // The native integer is cast straight to the enum, so values with no matching member
            // pass through unchanged.
            get { return (HeuristicDetectionLevels)SavapiGetInt(Options.SAVAPI_OPTION_HEUR_LEVEL); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_HEUR_LEVEL, (uint)value); }
        }

        /// <summary>
        /// Gets and sets a path (absolute or releative) to a place where savapi shall store files while
        /// scanning for viruses. If not set, it is being stored by the system.
        /// </summary>
        public string TempDirectory
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_SCAN_TEMP); }
            set { SavapiSetString(Options.SAVAPI_OPTION_SCAN_TEMP, value); }
        }


        /// <summary>
        /// Gets and sets the time in seconds for a maximum scantime. If the scantime exceeds this timeframe savapi will
        /// raise an APC_PRIORITY_SKIPPED virus warning and stop scanning. This file will not be scanned.
        /// </summary>
        public uint ScanTimeout
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_SCAN_TIMEOUT); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_SCAN_TIMEOUT, value); }
        }

        /// <summary>
        /// Determines if savapi shall reapair infected files if possible.
        /// </summary>
        public bool Repair
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_REPAIR); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_REPAIR, value); }
        }

        /// <summary>
        /// Gets and sets the scan mode (Default, Contents Analysis, Executalbe Analysis, Executable Analysis Full).
        /// Use this to set the scanning mode of savapi.
        /// </summary>
        public string ScanMode
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_SCAN_MODE); }
            set { SavapiSetString(Options.SAVAPI_OPTION_SCAN_MODE, value); }
        }

        /// <summary>
        /// Determines if savapi shall detect MIME structures.
        /// </summary>
        public bool MimeScan
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_MIME_SCAN); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_MIME_SCAN, value); }
        }

        /// <summary>
        /// Determines if savapi shall detect PGP structures.
        /// </summary>
        public bool PgpScan
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_PGP_SCAN); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_PGP_SCAN, value); }
        }

        /// <summary>
        /// Determines if savapi shall support the progress callback while scanning or not
        /// </summary>
        public bool ScanProgress
        {
            get { return SavapiGetBool(Options.SAVAPI_OPTION_SCAN_PROGRESS); }
            set { SavapiSetBool(Options.SAVAPI_OPTION_SCAN_PROGRESS, value); }
        }

        /// <summary>
        /// Timeout for APC requests. Value is in milliseconds and defaults to 15.000 (15s).
        /// Useful to increase in slow network environments.
        /// </summary>
        public uint ApcScanTimeout
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_APC_CONNECTION_TIMEOUT); }
            set { SavapiSetInt(Options.SAVAPI_OPTION_APC_CONNECTION_TIMEOUT, value); }
        }

        /// <summary>
        /// Version of savapi
        /// </summary>
        public Version SavapiVersion
        {
            get
            {
                string version = SavapiGetString(Options.SAVAPI_OPTION_SAVAPI);
                if (string.IsNullOrEmpty(version))
                {
                    // An empty result yields Version 0.0 instead of throwing; the two properties
                    // that follow have no such guard and throw on an empty string.
                    return new Version();
                }
                return new Version(version);
            }
        }

        /// <summary>
        /// Version of the savapi scan engine
        /// </summary>
        public Version SavapiEngineVersion
        {
            get { return new Version(SavapiGetString(Options.SAVAPI_OPTION_AVE_VERSION)); }
        }

        /// <summary>
        /// Version of VDF-Files
        /// </summary>
        public Version VdfVersion
        {
            get { return new Version(SavapiGetString(Options.SAVAPI_OPTION_VDF_VERSION)); }
        }

        /// <summary>
        /// The savapi process id
        /// </summary>
        public string SavapiProcessId
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_PID); }
        }

        /// <summary>
        /// Return expiration date of savapi
        /// </summary>
        public DateTime SavapiExpirationData
        {
            get
            {
                var date = SavapiGetString(Options.SAVAPI_OPTION_EXPIRE);
                // A result shorter than 8 characters, including the empty string returned on
                // failure, is treated as never expiring.
                if (date != null && date.Length >= 8)
                {
                    // strings are in the following format: yyyymmdd, e.g 20120101
                    return DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
                }
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Return expiration date of vdfs
        /// </summary>
        public DateTime VdfExpirationData
        {
            get
            {
                // There is no guard here, so an empty string returned on failure makes ParseExact
                // throw FormatException.
                return DateTime.ParseExact(SavapiGetString(Options.SAVAPI_OPTION_VDF_DATE), "yyyyMMdd", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Number of signatures provided by the VDF-Files
        /// </summary>
        public uint VdfNumberOfSignatures
        {
            get { return SavapiGetInt(Options.SAVAPI_OPTION_VDFSIGCOUNT); }
        }

        /// <summary>
        /// All categories selected for detection
        /// </summary>
        public string SelectableDetect
        {
            get { return SavapiGetString(Options.SAVAPI_OPTION_SELECTABLE_DETECT); }
        }

        /// <summary>
        /// Gets the string-Description from savapi, depending on the category.
        /// </summary>
        /// <param name="category">
        /// The <see cref="DetectionCategory"/> whose description is requested
        /// </param>
        /// <returns>
        /// The description associated with the category provided, or null if category
        /// could not be found.
        /// </returns>
        public string GetDescription(DetectionCategory category)
        {
            return SavapiGetString(CategoryToSavapiDescription(category));
        }

        /// <summary>
        /// Enables a category for detection
        /// </summary>
        /// <param name="category">
        /// The category you want to enable
        /// </param>
        /// <param name="enable">
        /// true: Enable, false: disable
        /// </param>
        public void EnableCategory(DetectionCategory category, bool enable)
        {
            SavapiSetBool(CategoryToSavapiDetectOption(category), enable);
        }
        /// <summary>
        /// Enables all categories savapi provides for detection
        /// </summary>
        public void EnableAllCategories()
        {
            SavapiSetBool(Options.SAVAPI_OPTION_DETECT_ALLTYPES, true);
        }

        /// <summary>
        /// Returns a value indicating whether the given detection category is enabled
        /// </summary>
        /// <param name="category">
        /// The category to check
        /// </param>
        /// <returns>
        /// True if the category is enabled, otherwise false
        /// </returns>
        public bool IsCategoryEnabled(DetectionCategory category)
        {
            return SavapiGetBool(CategoryToSavapiDetectOption(category));
        }

        /// <summary>
        /// Enables notification for a specific category
        /// </summary>
        /// <param name="category">
        ///  The Category you want to enable outputs for
        /// </param>
        /// <param name="enable">
        ///  Enable true/false
        /// </param>
        public void EnableNotify(NotifyCategory category, bool enable)
        {
            SavapiSetBool(CategoryToSavapiNotifyCategory(category), enable);
        }

        /// <summary>
        /// Returns a value indicating whether the given notification category is enabled
        /// </summary>
        /// <param name="category">
        /// The category to check
        /// </param>
        /// <returns>
        /// True if the category is enabled, otherwise false
        /// </returns>
        public bool IsNotifyEnabled(NotifyCategory category)
        {
            return SavapiGetBool(CategoryToSavapiNotifyCategory(category));
        }

        #region private static methods
        /// <summary>
        /// Converts the given <see cref="DetectionCategory"/> to it's Savapi value
        /// </summary>
        /// <param name="category">
        /// The category to convert
        /// </param>
        /// <returns>
        /// The converted value
        /// </returns>
        private static Options CategoryToSavapiDescription(DetectionCategory category)
        {
            switch (category)
            {
                case DetectionCategory.AdvertisingSpy:
                    return Options.SAVAPI_OPTION_DESCR_ADSPY;
                case DetectionCategory.ApplicationOfDubiousOrigin:
                    return Options.SAVAPI_OPTION_DESCR_APPL;
                case DetectionCategory.BackdoorControlSoftware:
                    return Options.SAVAPI_OPTION_DESCR_BDC;
                case DetectionCategory.Dialer:
                    return Options.SAVAPI_OPTION_DESCR_DIAL;
                case DetectionCategory.Game:
                    return Options.SAVAPI_OPTION_DESCR_GAME;
                case DetectionCategory.HiddenExtension:
                    return Options.SAVAPI_OPTION_DESCR_HIDDENEXT;
                case DetectionCategory.JokeProgram:
                    return Options.SAVAPI_OPTION_DESCR_JOKE;
                case DetectionCategory.Compression:
                    return Options.SAVAPI_OPTION_DESCR_PCK;
                case DetectionCategory.Phishing:
                    return Options.SAVAPI_OPTION_DESCR_PHISH;
                case DetectionCategory.SecurityViolation:
                    return Options.SAVAPI_OPTION_DESCR_SPR;
                case DetectionCategory.Adwertisement:
                    return Options.SAVAPI_OPTION_DESCR_ADWARE;
                case DetectionCategory.PotentialFraudulentSoftware:
                    return Options.SAVAPI_OPTION_DESCR_PFS;
                default:
                    // Any enum value without a mapping throws ArgumentException, so a new
                    // DetectionCategory member needs a case in both mappers.
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Converts the given <see cref="DetectionCategory"/> to it's savapi value
        /// </summary>
        /// <param name="category">
        /// The category to convert
        /// </param>
        /// <returns>
        /// The converted value
        /// </returns>
        private static Options CategoryToSavapiDetectOption(DetectionCategory category)
        {
            switch (category)
            {
                case DetectionCategory.AdvertisingSpy:
                    return Options.SAVAPI_OPTION_DETECT_ADSPY;
                case DetectionCategory.ApplicationOfDubiousOrigin:
                    return Options.SAVAPI_OPTION_DETECT_APPL;
                case DetectionCategory.BackdoorControlSoftware:
                    return Options.SAVAPI_OPTION_DETECT_BDC;
                case DetectionCategory.Dialer:
                    return Options.SAVAPI_OPTION_DETECT_DIAL;
                case DetectionCategory.Game:
                    return Options.SAVAPI_OPTION_DETECT_GAME;
                case DetectionCategory.HiddenExtension:
                    return Options.SAVAPI_OPTION_DETECT_HIDDENEXT;
                case DetectionCategory.JokeProgram:
                    return Options.SAVAPI_OPTION_DETECT_JOKE;
                case DetectionCategory.Compression:
                    return Options.SAVAPI_OPTION_DETECT_PCK;
                case DetectionCategory.Phishing:
                    return Options.SAVAPI_OPTION_DETECT_PHISH;
                case DetectionCategory.SecurityViolation:
                    return Options.SAVAPI_OPTION_DETECT_SPR;
                case DetectionCategory.Adwertisement:
                    return Options.SAVAPI_OPTION_DETECT_ADWARE;
                case DetectionCategory.PotentialFraudulentSoftware:
                    return Options.SAVAPI_OPTION_DETECT_PFS;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Converts the <see cref="NotifyCategory"/> to it's savapi value.
        /// </summary>
        /// <param name="category">
        /// The category to convert
        /// </param>
        /// <returns>
        /// The converted value.
        /// </returns>
        private static Options CategoryToSavapiNotifyCategory(NotifyCategory category)
        {
            switch (category)
            {
                case NotifyCategory.Repair:
                    return Options.SAVAPI_OPTION_NOTIFY_REPAIR;
                case NotifyCategory.Office:
                    return Options.SAVAPI_OPTION_NOTIFY_OFFICE;
                case NotifyCategory.OfficeMacro:
                    return Options.SAVAPI_OPTION_NOTIFY_OFFICE_MACRO;
                case NotifyCategory.AlertUrl:
                    return Options.SAVAPI_OPTION_NOTIFY_ALERTURL;
                default:
                    throw new ArgumentException();
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Retrieves a value accociated with a savapi option as string
        /// </summary>
        /// <param name="option">
        /// The option whose value shall be retrieved
        /// </param>
        /// <returns>
        /// The value associated with this option. Empty string on failure.
        /// </returns>
        internal string SavapiGetString(Options option)
        {
            // A 32-character first attempt covers short values; longer ones go through the retry
            // path.
            return SavapiGetString(option, 32);
        }

        /// <summary>
        /// Retrieves a value accociated with a savapi option as string
        /// </summary>
        /// <param name="option">
        /// The option whose value shall be retrieved
        /// </param>
        /// <param name="initialBufferSize">
        /// This is mainly for testing purposes and shall not force savapi
        /// to use another size internally if the result is too large.
        /// </param>
        internal virtual string SavapiGetString(Options option, uint initialBufferSize)
        {
            uint size = initialBufferSize;
            // The starting capacity also bounds what the native side may write on the first call,
            // because size is passed along with it.
            StringBuilder valueBuffer = new StringBuilder((int)initialBufferSize);

            var result = NativeMethods.SAVAPI_get(savapiInstance, option, valueBuffer, ref size);
            // On BufferTooSmall the native side reports the required size through size; the buffer
            // is grown and the call is made once more.
            if (result == Status.BufferTooSmall)
            {
                valueBuffer.Capacity = (int)size;
                result = NativeMethods.SAVAPI_get(savapiInstance, option, valueBuffer, ref size);
            }

            if (result != Status.Success)
                return string.Empty;

            return valueBuffer.ToString();
        }

        private bool SavapiGetBool(Options option)
        {
            string value = SavapiGetString(option);
            if (string.IsNullOrEmpty(value))
            {
                // An empty value, which is also what a failed read returns, throws a plain
                // Exception with no status attached.
                throw new Exception();
            }
            
            // Only "1" counts as true; any other non-empty text reads as false.
            return value == "1";
        }

        private uint SavapiGetInt(Options option)
        {
            string value = SavapiGetString(option);
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception();
            }

            // Text that is not a number or exceeds the uint range throws FormatException or
            // OverflowException.
            return Convert.ToUInt32(value);
        }

        internal virtual void SavapiSetString(Options option, string value)
        {
            Savapi.CheckResult(NativeMethods.SAVAPI_set(savapiInstance, option, value));
            // The option is recorded only after the native set succeeds, because CheckResult
            // throws first on failure.
            SaveAsModifiedOption(option, value);
        }

        private void SaveAsModifiedOption(Options option, string value)
        {
            modifiedOptions[option] = value;
        }

        private void SavapiSetBool(Options option, bool value)
        {
            SavapiSetString(option, value ? "1" : "0");
        }

        private void SavapiSetInt(Options option, uint value)
        {
            // ToString uses the current culture, but for uint the result is plain digits, for
            // example 1048576.
            SavapiSetString(option, value.ToString());
        }
        #endregion
    }
}
