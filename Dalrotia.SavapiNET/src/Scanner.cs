using System;
using Utilizr.Logging;
using Log = Utilizr.Logging.Log;

namespace Dalrotia.SavapiNET
{
	/// <summary>
	/// Wraps one native SAVAPI instance. Per-file findings are not returned by ScanFile; they
	/// arrive through the events, which are raised from the native callbacks.
	/// </summary>
	public class Scanner : IScanner, IDisposable
	{
		private IntPtr savapiInstance;
		private readonly FileSystemEnumerator fileSystemEnumerator;

		#region Callback function members
		/// <summary>
		/// These delegates stay in fields for the scanner's lifetime so the garbage collector
		/// cannot collect them while the native side holds their function pointers. Unregistering
		/// also has to pass the same instances that were registered.
		/// </summary>
		private Callback reportFileStatusCallback;
		private Callback reportErrorCallback;
		private Callback preScanCallback;
		private Callback archiveOpenCallback;
		private Callback reportProgressCallback;
		private Callback reportContentCallback;
		private Callback reportScanDetailsCallback;
		private Callback onAccessFileResultCallback;
		#endregion Callback function members

		/// <summary>
		/// Set only while ScanFile runs. ScannerPool polls it through IsScanning to decide when
		/// every agent is idle.
		/// </summary>
		private bool isScanning;
		private bool isOnAccessScanner;
		private EventHandler<EventArgs> engineReloadedHandler;
		public ScannerUserData userData;

		public event EventHandler<FileStatusEventArgs> OnReportFileStatus;
		public event EventHandler<ErrorEventArgs> OnReportError;
		public event EventHandler<PreScanEventArgs> OnPreScan;
		public event EventHandler<OpenArchiveEventArgs> OnArchiveOpen;
		public event EventHandler<ReportProgressEventArgs> OnReportProgress;
		public event EventHandler<ReportContentEventArgs> OnReportContent;
		public event EventHandler<ReportScanDetailsEventArgs> OnReportScanDetails;

		public event EventHandler<OnAccessFileResultEventArgs> OnAccessFileResult;

		/// <summary>
		/// Set by Savapi's reload event, possibly from another thread, and consumed by the next
		/// ScanFile.
		/// </summary>
		internal bool EngineReloaded { get; set; }


		public SavapiOptions Options { get; set; }

		private void ScannerCtorHelper()
		{
			// Options wraps the current instance handle, so it is created before the callbacks are
			// registered. Options.Reload repoints it whenever the instance is recreated.
			Options = new SavapiOptions(savapiInstance);

			InitializeCallbackFunctions();
			RegisterCallbacks();

			// The handler captures this scanner, so the subscription keeps the scanner reachable
			// until Dispose removes it.
			engineReloadedHandler = (sender, args) =>
			{
				EngineReloaded = true;
			};
			Savapi.EngineReloaded += engineReloadedHandler;
		}

		/// <summary>
		/// Creates a new instance of a Savapi based scanner.
		/// </summary>
		public Scanner()
		{
			// This scanner owns the instance it creates here and releases it in Dispose.
			CreateSavapiInstance();
			fileSystemEnumerator = new FileSystemEnumerator();
			isOnAccessScanner = false;
			ScannerCtorHelper();
		}

		/// <summary>
		/// Creates a new instance of a Savapi based scanner that is an On access scanner.
		/// </summary>
		/// <param name="savapiInstance"> A Savapi instance that is used by this scanner. </param>
		internal Scanner(ref IntPtr savapiInstance)
		{
			// The instance is borrowed from the on-access scanner; isOnAccessScanner stops Dispose
			// from releasing it.
			this.savapiInstance = savapiInstance;
			fileSystemEnumerator = new FileSystemEnumerator();
			isOnAccessScanner = true;
			ScannerCtorHelper();
		}

		public Status ScanFile(string filePath)
		{
			// The swap happens before the scan, so the file is scanned by an instance created
			// after the reload. In Manual mode the flag stays set and the instance is left as it
			// is, as is the instance that an on-access scanner borrows.
			if (EngineReloaded && Savapi.EngineReloadHandling == EngineReloadHandling.Automatic && !isOnAccessScanner)
			{
				ReinitializeScanner();
				EngineReloaded = false;
			}

			try
			{
				// Cleared in finally so an exception from the native call cannot leave the scanner
				// reported as busy.
				isScanning = true;
				return NativeMethods.SAVAPI_scan(savapiInstance, filePath);
			}
			finally
			{
				isScanning = false;
			}
		}

		public void ScanDirectory(string directoryPath)
		{
			try
			{
				// Each file's Status is discarded here. Per-file outcomes come through the events,
				// and enumeration errors go to OnReportError.
				fileSystemEnumerator.Enumerate(directoryPath, file => ScanFile(file), TriggerReportError);
			}
			catch (Exception ex)
			{
				// Failures of the enumeration itself are reported as an error event, not rethrown
				// to the caller.
				TriggerReportError(ex);
			}
		}

		public void AbortScan()
		{
			SAVAPI_signal_data data = new SAVAPI_signal_data();
			// The native abort stops the file in progress first; then the enumerator stops handing
			// out further files.
			Savapi.CheckResult(NativeMethods.SAVAPI_send_signal(savapiInstance, 1u, ref data));
			fileSystemEnumerator.AbortEnumerating();
		}

		private void TriggerReportError(Exception exception)
		{
			OnReportError.SafeInvoke(this, new ErrorEventArgs(new ErrorData() { Category = ErrorCategory.Generic, ErrorLevel = ErrorLevel.Error }, exception));
		}

		/// <summary>
		/// Order matters. Callbacks are unregistered while the old handle is still valid, and
		/// registered again only once the new instance exists, because each registration is made
		/// against an instance handle.
		/// </summary>
		private void ReinitializeScanner()
		{
			UnregisterCallbacks();

			ReleaseSavapiInstance();
			CreateSavapiInstance();
			Options.Reload(savapiInstance);

			RegisterCallbacks();
		}

		private void CreateSavapiInstance()
		{
			SAVAPI_instance_init init = new SAVAPI_instance_init();
			Savapi.CheckResult(NativeMethods.SAVAPI_create_instance(ref init, ref this.savapiInstance));
		}

		private void ReleaseSavapiInstance()
		{
			Savapi.CheckResult(NativeMethods.SAVAPI_release_instance(ref this.savapiInstance));
		}

		private void RegisterCallbacks()
		{
			RegisterCallback(CallbackTypes.FileStatusReport, this.reportFileStatusCallback);
			RegisterCallback(CallbackTypes.ErrorReport, this.reportErrorCallback);
			RegisterCallback(CallbackTypes.PreScan, this.preScanCallback);
			RegisterCallback(CallbackTypes.ArchiveOpen, this.archiveOpenCallback);
			RegisterCallback(CallbackTypes.ProgressReport, this.reportProgressCallback);
			RegisterCallback(CallbackTypes.ContentReport, this.reportContentCallback);
			RegisterCallback(CallbackTypes.ScanDetailsReport, this.reportScanDetailsCallback);
			RegisterCallback(CallbackTypes.OnAccessFileResult, this.onAccessFileResultCallback);
		}

		/// <summary>
		/// These fields are null when construction failed before InitializeCallbackFunctions, and
		/// the finalizer still calls Dispose on such an object.
		/// </summary>
		private void UnregisterCallbacks()
		{
			if (this.reportFileStatusCallback != null)
				UnregisterCallback(CallbackTypes.FileStatusReport, this.reportFileStatusCallback);

			if (this.reportErrorCallback != null)
				UnregisterCallback(CallbackTypes.ErrorReport, this.reportErrorCallback);

			if (this.preScanCallback != null)
				UnregisterCallback(CallbackTypes.PreScan, this.preScanCallback);

			if (this.archiveOpenCallback != null)
				UnregisterCallback(CallbackTypes.ArchiveOpen, this.archiveOpenCallback);

			if (this.reportProgressCallback != null)
				UnregisterCallback(CallbackTypes.ProgressReport, this.reportProgressCallback);

			if (this.reportContentCallback != null)
				UnregisterCallback(CallbackTypes.ContentReport, this.reportContentCallback);

			if (this.reportScanDetailsCallback != null)
				UnregisterCallback(CallbackTypes.ScanDetailsReport, this.reportScanDetailsCallback);

			if (this.onAccessFileResultCallback != null)
				UnregisterCallback(CallbackTypes.OnAccessFileResult, this.onAccessFileResultCallback);
		}

		private void InitializeCallbackFunctions()
		{
			this.reportFileStatusCallback = new Callback(this.ReportFileStatusCallback);
			this.reportErrorCallback = new Callback(this.ReportErrorCallback);
			this.preScanCallback = new Callback(this.PreScanCallback);
			this.archiveOpenCallback = new Callback(this.ArchiveOpenCallback);
			this.reportProgressCallback = new Callback(this.ReportProgressCallback);
			this.reportContentCallback = new Callback(this.ReportContentCallback);
			this.reportScanDetailsCallback = new Callback(this.ReportScanDetailsCallback);
			this.onAccessFileResultCallback = new Callback(this.OnAccessFileResultCallback);
		}

		private void RegisterCallback(CallbackTypes callbackName, Callback callback)
		{
			Savapi.CheckResult(NativeMethods.SAVAPI_register_callback(savapiInstance, callbackName, callback));
		}

		private void UnregisterCallback(CallbackTypes callbackName, Callback callback)
		{
			Savapi.CheckResult(NativeMethods.SAVAPI_unregister_callback(savapiInstance, callbackName, callback));
		}

		private Int32 ReportFileStatusCallback(ref CallbackData data)
		{
			this.OnReportFileStatus.SafeInvoke(this, new FileStatusEventArgs(data));
			return 0;
		}

		private Int32 ReportErrorCallback(ref CallbackData data)
		{
			this.OnReportError.SafeInvoke(this, new ErrorEventArgs(data));
			return 0;
		}

		private Int32 PreScanCallback(ref CallbackData data)
		{
			// Cancel starts false, so with no subscriber the engine is told to continue.
			// Convert.ToInt32 maps true to 1 and false to 0.
			var e = new PreScanEventArgs(data) { Cancel = false };
			this.OnPreScan.SafeInvoke(this, e);
			return Convert.ToInt32(e.Cancel); // it's OK, only OpenArchiveCallback supports a different return value
		}

		private Int32 ArchiveOpenCallback(ref CallbackData data)
		{
			var e = new OpenArchiveEventArgs(data) { Cancel = false };
			this.OnArchiveOpen.SafeInvoke(this, e);
			return Convert.ToInt32(e.Cancel);
		}

		private Int32 ReportProgressCallback(ref CallbackData data)
		{
			this.OnReportProgress.SafeInvoke(this, new ReportProgressEventArgs(data));
			return 0;
		}

		private Int32 ReportScanDetailsCallback(ref CallbackData data)
		{
			this.OnReportScanDetails.SafeInvoke(this, new ReportScanDetailsEventArgs(data));
			return 0;
		}

		private Int32 ReportContentCallback(ref CallbackData data)
		{
			this.OnReportContent.SafeInvoke(this, new ReportContentEventArgs(data));
			return 0;
		}

		private Int32 OnAccessFileResultCallback(ref CallbackData data)
		{
			// Defaults to allow, so access is granted unless a subscriber changes ActionToTake.
			var e = new OnAccessFileResultEventArgs(data) { ActionToTake = SAVAPI_OA_SCAN_RESULT.SAVAPI_OA_RESULT_ALLOW };
			this.OnAccessFileResult.SafeInvoke(this, e);

			return Convert.ToInt32(e.ActionToTake);
		}

		/// <summary>
		/// Not part of IScanner; ScannerPool casts to Scanner to reach it.
		/// </summary>
		public bool IsScanning()
		{
			return isScanning;
		}

		/// <summary>
		/// Performs the required cleanup to destroy the Savapi scanner. Releases the corresponding SAVAPI instance.
		/// Even if you don't call this function the system will call it for you when this object is being destroyed.
		/// </summary>
		public void Dispose()
		{
			Savapi.EngineReloaded -= engineReloadedHandler;
			UnregisterCallbacks();

			// On access scanners have a SAVAPI instance that is managed by On access scanner
			// If this condition is not handled properly the on access processes will be killed.
			if (!isOnAccessScanner)
			{
				ReleaseSavapiInstance();
			}
			// Called after the cleanup, so a completed Dispose keeps the finalizer from running it
			// a second time.
			GC.SuppressFinalize(this);
		}

		~Scanner()
		{
			// Runs on the finalizer thread when Dispose was never called.
			Dispose();
		}
	}
}
