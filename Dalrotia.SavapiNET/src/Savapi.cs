using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// This class contains all globally effective methods for initializing and finalizing the Savapi interface.
    /// During runtime the scans can be executed in different threads without having to change the underlying
    /// structures in any way. Therefore, it is very important that the Savapi class is the only class which holds
    /// a state for the currently instantiated scanner instances. <br></br>
    /// Using this class and its functions is the entry point to the Savapi .Net wrapper.<br></br>
    /// Those member functions marked as internal are used for <see cref="Scanner"/> class.
    /// </summary>
    public static class Savapi
    {
        #region private variable fields
        // private fields are described in the API description behind "///" marks
        /// <summary>
        /// The provides access to the event for logging. You can leave out setting callback/adding a event handler if you want to read
        /// logging messages from command line
        /// </summary>
        private static EventHandler<LoggerEventArgs> onLoggerMessage;
        /// <summary>
        /// The log callback instance used when registered
        /// </summary>
        private static LogCallback logCallback;
        /// <summary>
        /// The current log level, all messages like the level above will be passed to the log callback
        /// </summary>
        private static LoggingLevel logLevel = LoggingLevel.Warning;
        /// <summary>
        /// Indicates if savapi OnAccess has been initialized
        /// </summary>
        private static bool oaInitialized;
        /// <summary>
        /// Indicates if apc has been initialized
        /// </summary>
        private static bool apcInitialized;
        /// <summary>
        /// The global initialization properties are stored here for later usage.
        /// </summary>
        private static SavapiGlobalInitProperties globalInitProperties;

        /// <summary>
        /// The updater instance exists from type initialization, so the Updater property never
        /// returns null unless an internal caller replaces it.
        /// </summary>
        private static Updater updater = new Updater();
        #endregion


        #region public variable fields
        // public fields are described in the API description behind "///" marks
        /// <summary>
        /// Initialize to null on program startup.
        /// Helps you to access the on access functionalities
        /// </summary>
        public static OnAccess onAccess;

        /// <summary>
        /// savapi_fd to ptr and ptr to savapi_fd map
        /// </summary>
        private static List<OnAccessPtrScanners> onAccessPtrScanners;

        /// <summary>
        /// Callback for realizing the OnAccess event-structure. E.x. on OnAccessScannerInitCallback, Scanner instance is created in application thread.
        /// Handle savapi_fd to ptr and ptr to savapi_fd with onAccessPtrScanners in SAVAPI.cs if need.
        /// </summary>
        public static event EventHandler<OnAccessInstanceEventArgs> OnAccessScannerInitCallback;

        /// <summary>
        /// Callback for realizing the OnAccess event-structure. E.x. on OnAccessScannerUninitCallback, Scanner terminate in application thread.
        /// Handle savapi_fd to ptr and ptr to savapi_fd with onAccessPtrScanners in SAVAPI.cs if need.
        /// </summary>
        public static event EventHandler<OnAccessInstanceEventArgs> OnAccessScannerUninitCallback;

        /// <summary>
        /// Folder where SAVAPI engine is located. In production environment the engine folder must be in same folder as application and default
        /// setting should be used. However, for debugging purposes it is possible to set binPath to solution root folder and have engine dll's there.
        /// </summary>
        private static string savapiSdkBinPath = AppDomain.CurrentDomain.BaseDirectory + @"\Savapi";

        /// <summary>
        /// Engine reload handling takes care of reloading because of VDF update and engine update.
        /// </summary>
        public static EngineReloadHandling EngineReloadHandling { get; private set; }

        /// <summary>
        /// Savapi module handle. Alloc on loadleray, free on unload library.
        /// </summary>
        private static IntPtr savapiModuleHandle = IntPtr.Zero;

        /// <summary>
        /// This event is triggered if the engine is reloaded either by <see cref="ReloadEngine()"/> or by automatic reloadings.
        /// Use this to recreate your scanner.
        /// </summary>
        public static EventHandler<EventArgs> EngineReloaded;
        #endregion

        #region public properties
        // public properties are described in the API description behind "///" marks
        /// <summary>
        /// Event which subscribes logging events. Usually used for all non-production usage. Logging is not intended for productive usage.
        /// This is where you can register to recieve a logging diagnostic.
        /// In order to use this functionality you must use <see cref="LogLevel"/> with LogLevel set to something different than the LoggingLevel.Off value.
        /// </summary>
        public static event EventHandler<LoggerEventArgs> OnLoggerMessage
        {
            // Adding the first handler also registers the native log callback, so native messages
            // only reach subscribers once someone has subscribed.
            add { AddLoggerEventHandler(value); }
            // Removing the last handler leaves the native callback registered; messages keep
            // arriving at LoggerCallback, which then finds no subscribers.
            remove { RemoveLoggerEventHandler(value); }
        }

        /// <summary>
        /// Sets the log level - if a logger is registered. The logger is not
        /// ready for productive use.
        /// </summary>
        public static LoggingLevel LogLevel
        {
            get { return logLevel; }
            set
            {
                // An unchanged level returns early, so no native call is made when the same value
                // is assigned again.
                if (logLevel == value)
                {
                    return;
                }
                logLevel = value;
                // The native callback is re-registered with the new level; if no handler was ever
                // added, logCallback is still null at this point and that null is what gets
                // passed.
                RegisterLoggerCallback();
            }
        }

        /// <summary>
        /// This is true if the savapi interface is initialized
        /// </summary>
        public static bool IsInitialized
        {
            // Initialization state is inferred only from the stored properties; Uninitialize
            // clears them once the engine has been shut down.
            get { return globalInitProperties != null; }
        }


        /// <summary>
        /// Read-only property to access the current global initilization properties.
        /// </summary>
        public static SavapiGlobalInitProperties GlobalInitProperties
        {
            get
            {
                return globalInitProperties;
            }
        }

        /// <summary>
        /// Set path to the folder where SAVAPI library is located
        /// </summary>
        public static string SavapiSdkBinPath
        {
            get { return savapiSdkBinPath; }
            set { savapiSdkBinPath = value; }
        }

        /// <summary>
        /// The version of Savapi.dll.
        /// </summary>
        public static Version Version
        {
            get
            {
                SAVAPI_version version = new SAVAPI_version();
                // A failing status throws SavapiException before any Version object is built.
                CheckResult(NativeMethods.SAVAPI_get_version(ref version));
                return new Version((int)version.major, (int)version.minor, (int)version.build_major, (int)version.build_minor);
            }
        }

        /// <summary>
        /// Gets the Updater instance if one is already created
        /// </summary>
        public static Updater Updater
        {
            get
            {
                return updater;
            }
            internal set
            {
                updater = value;
            }
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Initializes the Savapi interface using the default options. After Uninitialize has been called one can call Initialize again to redo the
        /// initialization process with different settings.
        /// </summary>
        /// <param name="productId">
        /// Your Dalrotia SDK product identifier.
        /// </param>
        /// <param name="protectionCloud">
        /// This flags specifies whether SAVAPI shall use the protection cloud for scanning.
        /// </param>
        /// <param name="onAccessScan">
        /// This flags specifies whether SAVAPI shall use the on access functionality.
        /// </param>
        /// <param name="engineReloadHandling">
        /// Specifies how engine reloads are handled.
        /// </param>
        /// <exception cref="DirectoryNotFoundException">
        /// The product folder referenced in <see cref="SavapiSdkBinPath"/> could not be found.
        /// </exception>
        /// <exception cref="DllNotFoundException">
        /// Either the SAVAPI library or key file could not be found.
        /// </exception>
        /// <exception cref="SavapiException">
        /// An error occured during initialization of the SAVAPI library.
        /// </exception>
        public static void Initialize(uint productId, ProtectionCloud protectionCloud = ProtectionCloud.Disabled, OnAccessScan onAccessScan = OnAccessScan.Disabled, EngineReloadHandling engineReloadHandling = EngineReloadHandling.Automatic)
        {
            // The default ApiMajorVersion (5), ApiMinorVersion (3) and the paths derived from
            // SavapiSdkBinPath come from the SavapiGlobalInitProperties constructor.
            Initialize(new SavapiGlobalInitProperties {ProductId = productId}, protectionCloud, onAccessScan, engineReloadHandling);
        }

        /// <summary>
        /// Initializes Savapi interface using given SavapiGlobalInitProperties
        /// </summary>
        /// <param name="globalInitProps">
        /// All the relevant information to initialize Savapi
        /// </param>
        /// <param name="protectionCloud">
        /// This flags specifies whether SAVAPI shall use the protection cloud for scanning.
        /// </param>
        /// <param name="onAccessScan">
        /// This flags specifies whether SAVAPI shall use the on access functionality.
        /// </param>
        /// <param name="engineReloadHandling">
        /// Specifies how engine reloads are handled.
        /// </param>
        /// <exception cref="DirectoryNotFoundException">
        /// The product folder referenced in <see cref="SavapiSdkBinPath"/> could not be found.
        /// </exception>
        /// <exception cref="DllNotFoundException">
        /// Either the SAVAPI library or key file could not be found.
        /// </exception>
        /// <exception cref="SavapiException">
        /// An error occured during initialization of the SAVAPI library.
        /// </exception>
        public static void Initialize(SavapiGlobalInitProperties globalInitProps, ProtectionCloud protectionCloud, OnAccessScan onAccessScan, EngineReloadHandling engineReloadHandling)
        {
            // A new OnAccess object and a new scanner map are created on every call, so any
            // earlier on-access scanner mapping is lost when Initialize runs again.
            onAccess = new OnAccess();
            // The 9999 is only an initial capacity; the list can still grow past it.
            onAccessPtrScanners = new List<OnAccessPtrScanners>(9999);

            GlobalInitProperties native = new GlobalInitProperties
            {
                ProgramType = globalInitProps.ProductId,
                ApiMajorVersion = globalInitProps.ApiMajorVersion,
                ApiMinorVersion = globalInitProps.ApiMinorVersion,
                EngineDirectoryPath = globalInitProps.EngineDirectoryPath,
                VdfDirectoryPath = globalInitProps.VdfsDirectoryPath,
                KeyFileName = globalInitProps.KeyFileName
            };

            // On-access uses a pending time of 0 and 16 worker threads; neither value is
            // configurable from outside.
            OnAccessInitData oaInitData = new OnAccessInitData
            {
                scmPendingTime = 0,
                threadsNumber = 16
            };

            // The default bin path is BaseDirectory + "\Savapi", which never equals BaseDirectory,
            // so with default settings the explicit load is always taken; it is skipped only when
            // the path is set exactly to the base directory.
            if (savapiSdkBinPath != AppDomain.CurrentDomain.BaseDirectory)
            {
                string savapiPath = Path.Combine(savapiSdkBinPath, "savapi.dll");
                // The library must be loaded from the configured folder before any P/Invoke into
                // savapi.dll, so that the later calls bind to this module.
                savapiModuleHandle = NativeMethods.LoadLibrary(savapiPath);

                if (savapiModuleHandle == IntPtr.Zero)
                {
                    // A load failure throws FileNotFoundException rather than the
                    // DllNotFoundException named in the documentation.
                    throw new FileNotFoundException("The SAVAPI binary could not be loaded", savapiPath);
                }
            }

            // The cloud component looks for its library and certificate in the same bin folder;
            // the 100 retries and 1000 timeout are fixed here.
            ApcInitData apcInitData = new ApcInitData
            {
                ScanMode = ApcScanMode.ModeFull,
                LibraryPath = savapiSdkBinPath,
                CertificatePath = savapiSdkBinPath,

                BlackoutRetries = 100,
                BlackoutTimeout = 1000
            };

            // Core initialization must succeed before the cloud and on-access parts are started; a
            // failure throws and leaves both flags false.
            CheckResult(NativeMethods.SAVAPI_initialize(ref native));
            // Stored once the core is initialized, so IsInitialized stays false when it fails.
            globalInitProperties = globalInitProps;
            // Enable the APC
            if (protectionCloud == ProtectionCloud.Enabled)
            {
                CheckResult(NativeMethods.SAVAPI_APC_initialize(ref apcInitData));
                // The flag is set only after success, so Uninitialize shuts down only the parts
                // that actually started.
                apcInitialized = true;
            }
            // Init on access api parts
            if (onAccessScan == OnAccessScan.Enabled)
            {
                CheckResult(NativeMethods.SAVAPI_OA_initialize(ref oaInitData));
                oaInitialized = true;
            }
            // The reload mode is assigned last, so if any earlier step throws it keeps its
            // previous value.
            EngineReloadHandling = engineReloadHandling;
        }

        private static int OnAccessInitCallback(IntPtr savapi_fd)
        {
            // Subscribers are expected to create a scanner and put it into instance.scanner;
            // whatever is there after the event is what gets mapped to this descriptor.
            OnAccessInstanceEventArgs instance = new OnAccessInstanceEventArgs(ref savapi_fd);
            OnAccessScannerInitCallback.SafeInvoke(null, instance);
            // A native descriptor is mapped to its scanner so that the uninit callback can find
            // and dispose the matching one.
            onAccessPtrScanners.Add(new OnAccessPtrScanners { savapi_fd = savapi_fd, scanner = instance.scanner});
            // 0 is returned to the native side unconditionally.
            return 0;
        }

        private static int OnAccessUninitCallback(IntPtr savapi_fd)
        {
            // An unknown descriptor, or one without a scanner, is left alone; a disposed entry
            // leaves the list.
            var index = onAccessPtrScanners.FindIndex(val => val.savapi_fd == savapi_fd);
            if (index >= 0)
            {
                onAccessPtrScanners[index].scanner?.Dispose();
                onAccessPtrScanners.RemoveAt(index);
            }
            return 0;
        }
        
        /// <summary>
        /// Static delegate fields keep the callbacks reachable; a delegate collected by the GC
        /// while native code still holds its pointer would crash the process on the next call.
        /// </summary>
        private static OnAccessInstanceCallback _pinnedInitCallback;
        private static OnAccessInstanceCallback _pinnedUninitCallback;
        /// <summary>
        /// Create created scanners on given callbacks
        /// </summary>
        public static void OnAccessCreateScanners()
        {
            // Pin callbacks to prevent garbage collection and app crashes
            if (_pinnedInitCallback == null)
            {
                _pinnedInitCallback = OnAccessInitCallback;
            }
            if (_pinnedUninitCallback == null)
            {
                _pinnedUninitCallback = OnAccessUninitCallback;
            }
            // Both callbacks must be created before this call, because native code may invoke them
            // for every instance it creates.
            CheckResult(NativeMethods.SAVAPI_OA_create_instances(_pinnedInitCallback, _pinnedUninitCallback));
        }

        /// <summary>
        /// Starts OnAccess scan
        /// </summary>
        public static void OnAccessStartScan()
        {
            CheckResult(NativeMethods.SAVAPI_OA_start_scan());
        }

        /// <summary>
        /// Stops OnAccess scan
        /// </summary>
        public static void OnAccessStopScan()
        {
            CheckResult(NativeMethods.SAVAPI_OA_stop_scan());
        }

        /// <summary>
        /// Replaces the engine and vdfs in a way that the new engine can be loaded
        /// </summary>
        public static void ReloadEngine()
        {
            // The helper is disposed after the reload, so the moved directory is used for
            // reinitialization while it still exists.
            using (var reloadHelper = new EngineReloadHelper(globalInitProperties.EngineDirectoryPath))
            {
                reloadHelper.MoveEngineFiles();
                // A shallow clone is enough here because only string paths are changed; the stored
                // globalInitProperties keep the original paths.
                var newGlobalInitProperties = globalInitProperties.Clone();
                newGlobalInitProperties.EngineDirectoryPath = reloadHelper.MovedDirectory;
                newGlobalInitProperties.VdfsDirectoryPath = reloadHelper.MovedDirectory;
                ReloadEngine(newGlobalInitProperties);
            }
        }

        /// <summary>
        /// Reloads the engine using a global initialization properties class
        /// </summary>
        /// <param name="globalInitProps">
        /// This defines the product (Enterprise) and the API version, the product name, path to the engine and path to the /vdf folder
        /// </param>
        public static void ReloadEngine(SavapiGlobalInitProperties globalInitProps)
        {
            // Unlike Initialize, this does not replace globalInitProperties, so later reads still
            // return the pre-reload values.
            GlobalInitProperties native = new GlobalInitProperties
            {
                ProgramType = globalInitProps.ProductId,
                ApiMajorVersion = 0, // Don't care
                ApiMinorVersion = 0, // Don't care
                EngineDirectoryPath = globalInitProps.EngineDirectoryPath,
                VdfDirectoryPath = globalInitProps.VdfsDirectoryPath,
                KeyFileName = globalInitProps.KeyFileName
            };
            CheckResult(NativeMethods.SAVAPI_reload_engine_ex(ref native));

            // Subscribers are notified only after a successful reload; a failing status throws
            // before this point and no event is raised.
            EngineReloaded.SafeInvoke(null, new EventArgs());
        }

        /// <summary>
        /// Uninitializes the Savapi interface and frees all allocated resources.
        /// </summary>
        ///<exception cref="SavapiException">Is thrown if uninitialization failed</exception>
        public static void Uninitialize()
        {
            if (oaInitialized)
            {
                // Shutdown runs in the reverse order of initialization: on-access first, then
                // cloud, then the core.
                CheckResult(NativeMethods.SAVAPI_OA_uninitialize());
                oaInitialized = false;
            }

            if (apcInitialized)
            {
                CheckResult(NativeMethods.SAVAPI_APC_uninitialize());
                apcInitialized = false;
            }

            // If an earlier step throws, the core uninitialize and the library release are
            // skipped.
            CheckResult(NativeMethods.SAVAPI_uninitialize());
            globalInitProperties = null;
            if (savapiModuleHandle != IntPtr.Zero)
            {
                // The handle is not reset to IntPtr.Zero, so a second Uninitialize would release
                // the same handle again.
                NativeMethods.FreeLibrary(savapiModuleHandle);
            }
        }

        /// <summary>
        /// Returns a new instance of the <see cref="Scanner"/> class
        /// </summary>
        /// <returns>
        /// The newly created scanner.
        /// </returns>
        /// <exception cref="SavapiException">
        ///     <para>
        /// Thrown when SAVAPI interface has not been initialized.
        /// </para>
        ///     <para>
        /// Is also thrown when scanner instantiation fails.
        /// </para>
        /// </exception>
        public static Scanner CreateScanner()
        {
            return new Scanner();
        }

        /// <summary>
        /// Returns a new instance of the <see cref="Scanner"/> class
        /// </summary>
        /// <returns>
        /// The newly created scanner.
        /// </returns>
        /// <exception cref="SavapiException">
        ///     <para>
        /// Thrown when SAVAPI interface has not been initialized.
        /// </para>
        ///     <para>
        /// Is also thrown when scanner instantiation fails.
        /// </para>
        /// </exception>
        private static Scanner CreateScanner(IntPtr savapi_fd)
        {
            return new Scanner(ref savapi_fd);
        }

        #endregion

        #region private static methods
        // private static methods are described in the API description behind "///" marks
        /// <summary>
        /// (Re)registers a the logger callback like it is/was requested by the user
        /// </summary>
        private static void RegisterLoggerCallback()
        {
            // The current level and callback are passed together, and 0 is used as the user data.
            CheckResult(NativeMethods.SAVAPI_set_log_callback(logCallback, LogLevel, 0));
        }

        /// <summary>
        /// The callback function which is registered by the user.
        /// </summary>
        /// <param name="loggingLevel">
        /// The level of the logging message
        /// </param>
        /// <param name="loggingMessage">
        /// The logging message
        /// </param>
        /// <param name="userData">
        /// Ignored
        /// </param>
        private static void LoggerCallback(LoggingLevel loggingLevel, string loggingMessage, IntPtr userData)
        {
            // SafeInvoke is an extension method, so a null subscriber list is passed to it and
            // handled there.
            onLoggerMessage.SafeInvoke(null, new LoggerEventArgs(loggingLevel, loggingMessage));
        }

        /// <summary>
        /// Unregisters the given event handler
        /// </summary>
        /// <param name="value">
        /// This handler is executed after the current message has been loged.
        /// </param>
        private static void RemoveLoggerEventHandler(EventHandler<LoggerEventArgs> value)
        {
            if (onLoggerMessage != null)
            {
                // Event removal goes through delegate removal, so removing a handler that was
                // never added has no effect.
                onLoggerMessage -= value;
            }
        }
        /// <summary>
        /// Adds the given event handler to get log messages. If this is the first handler added,
        /// the log callback is registered with the savapi interface.
        /// </summary>
        /// <param name="value">
        /// The handler added
        /// </param>
        private static void AddLoggerEventHandler(EventHandler<LoggerEventArgs> value)
        {
            if (onLoggerMessage == null)
            {
                // The delegate is stored in a static field so the GC cannot collect it while
                // native code holds its pointer.
                logCallback = LoggerCallback;
                RegisterLoggerCallback();
            }
            onLoggerMessage += value;
        }
        #endregion

        #region #internal methods
        // internal methods are visible within the savapi wrapper which is implemented
        // in the following files of this assembly (Savapi.cs and Scanner.cs)
        /// <summary>
        /// Checks the status value for the savapi interface and throws an exception
        /// if the savapi interface returned an error message.
        /// </summary>
        /// <param name="status">
        /// The status to check
        /// </param>
        /// <exception cref="SavapiException">
        /// Is thrown if status has not been Status.Success
        /// </exception>
        internal static void CheckResult(Status status)
        {
            if (status != Status.Success)
            {
                // Every non-Ok status becomes a SavapiException carrying that status as Code.
                throw new SavapiException(status);
            }
        }
        #endregion

        #region other #internal methods
        /// <summary>
        /// Use this to create SAVAPI engine malware DAT files. Works only with packed engine.
        /// </summary>
        /// <param name="directory">
        /// SAVAPI dir to create DAT files into. The directory must exist already.
        /// </param>
        public static void ExtractMalwareNames(string directory)
        {
            Savapi.CheckResult(NativeMethods.SAVAPI_extract_malware_names(directory));
        }

        /// <summary>
        /// Retrieves the contents of the base malware DAT-file, which is part of the SAVAPI engine.
        /// </summary>
        /// <returns>Content of the DAT-file or NULL on error.</returns>
        /// <note>This method is only intended for the approved Dalrotia SDK customers. (INT/internal: Command line scanner is using this for -davscan functionality.)</note>
        public static string GetMalwareNamesFile()
        {
            using (var scanner = Savapi.CreateScanner())
            {
                if (scanner != null)
                {
                    // A fresh scanner is used only to read this option and is disposed afterwards;
                    // a failed read yields an empty string, not null.
                    return scanner.Options.SavapiGetString(Options.SAVAPI_OPTION_MALWARE_NAMES_FILE);
                }
            }
            // new never returns null, so this line is reached only if the null check is changed.
            return null;
        }
        #endregion
    }
}
