/*
 * Runs several feature back ends as a Windows service, each exposed as a named-pipe server.
 * OnStart reports start-pending to the service control manager, hooks a process-wide
 * unhandled-exception handler, opens the antivirus, applications, junk shredder, startup programs
 * and firewall servers in turn, then reports running. OnStop pauses the realtime scanner, closes
 * the same servers and flushes the log before reporting stopped. The crash handler gathers what
 * user and account details it can, sends a report, flushes logs and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Engine.Win;
using Engine.Win.ipc.Antivirus;
using Engine.Win.ipc.Applications;
using Engine.Win.ipc.Firewall;
using Engine.Win.ipc.JunkShredder;
using Engine.Win.ipc.StartupPrograms;
using Mindscape.Raygun4Net;
using SSCore.User;
using Utilizr;
using Utilizr.Hardware;
using Utilizr.Info;
using Utilizr.IPC;
using Utilizr.Logging;

namespace SecurityService
{
    public partial class SecurityService : ServiceBase
    {
        /// <summary>
        /// Sends the state held in _status to the service control manager for this service's
        /// handle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        /// <summary>
        /// Created in OnStart and reused by OnStop, so OnStop relies on OnStart having run first.
        /// </summary>
        private ServiceStatus _status;
        private RaygunClient _raygunClient;

        public SecurityService()
        {
            InitializeComponent();

            // Logging is set up in the constructor, before OnStart, so failures while the servers
            // start can still be written to service.log.
            Log.BasicConfigure(Path.Combine(AppInfo.LogDirectory, "service.log"), "{Asctime} : {Category,10} : {LevelName} : {Message} : {InterestingObjects}", null, LoggingLevel.Info, null);

            LogC.FileName = "service";
            _raygunClient = new RaygunClient("YOUR_RAYGUN_API_KEY");
            _raygunClient.ApplicationVersion = SSApp.VERSION_STRING + ".w";
        }

        protected override void OnStart(string[] args)
        {
            _status = new ServiceStatus();
            _status.dwCurrentState = ServiceState.SERVICE_START_PENDING;
            // Tells the service control manager to allow up to 100000 ms (100 seconds) before the
            // pending start counts as hung.
            _status.dwWaitHint = 100000;
            SetServiceStatus(this.ServiceHandle, ref _status);

            // Hooked before any server starts, so exceptions raised later on other threads reach
            // the crash handler.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            try
            {
                // If any server throws, the ones after it are not started, the error is logged and
                // rethrown, and the running state is never reported.
                SingletonServiceHelper<AntivirusService, IAntivirusService>.StartServer("net.pipe://localhost/jdiss/jdiantivirusservice");
                SingletonServiceHelper<ApplicationsService, IApplicationsService>.StartServer("net.pipe://localhost/jdiss/jdiapplicationsservice");
                SingletonServiceHelper<JunkShredderService, IJunkShredderService>.StartServer("net.pipe://localhost/jdiss/jdijunkshredderservice");
                SingletonServiceHelper<StartupProgramsService, IStartupProgramService>.StartServer("net.pipe://localhost/jdiss/jdistartupprogramsservice");
                SingletonServiceHelper<FirewallService, IFirewallService>.StartServer("net.pipe://localhost/jdiss/jdifirewall");
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }

            _status.dwCurrentState = ServiceState.SERVICE_RUNNING;
            SetServiceStatus(this.ServiceHandle, ref _status);
        }


        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; in that case the cast yields null.
            Log.Exception(e.ExceptionObject as Exception);
            var customData = new Dictionary<string, object>();

            // User info is best effort: any failure leaves the client's user unset, and the report
            // is still sent.
            try
            {
                this._raygunClient.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage(Details.Instance.EmailAddress)
                {
                    IsAnonymous = Details.Instance.EmailAddress.IsNullOrEmpty(),
                    FullName = Details.Instance.Name,
                    UUID = UniqueID.GenerateUniqueHardwareID()
                };
            }
            catch (Exception)
            {
            }

            // Keys are added in order, so if one read throws, the keys before it are still sent
            // and the CRASH log line is not written.
            try
            {
                customData["PlanName"] = Account.Instance.PlanName;
                customData["PlanExpiry"] = Account.Instance.PlanExpires;
                customData["OS"] = Environment.OSVersion.ToString();
                customData["Bitness"] = Platform.Is64BitOS ? "64" : "32";
                customData["Savapi"] = SingletonServiceHelper<AntivirusService, IAntivirusService>.Instance.GetApiVersion();
                customData["SavapiVDF"] = SingletonServiceHelper<AntivirusService, IAntivirusService>.Instance.GetDefinitionVersion();

                Log.Exception("CRASH", e.ExceptionObject as Exception);
            }
            catch (Exception)
            {
            }

            _raygunClient.Send(e.ExceptionObject as Exception, null, customData);

            // The log is flushed before Environment.Exit so buffered entries are not lost when the
            // process ends.
            LogC.Flush();
            Environment.Exit(0);
        }

        protected override void OnStop()
        {
            _status.dwCurrentState = ServiceState.SERVICE_STOP_PENDING;
            SetServiceStatus(this.ServiceHandle, ref _status);

            try
            {
                // Pausing the scanner is best effort, so the servers are stopped even if this call
                // fails.
                SingletonServiceHelper<AntivirusService, IAntivirusService>.Instance.PauseRealtimeScanner();
            }
            catch (Exception)
            {
            }

            // Servers are closed in the same order OnStart opened them.
            SingletonServiceHelper<AntivirusService, IAntivirusService>.StopServer();
            SingletonServiceHelper<ApplicationsService, IApplicationsService>.StopServer();
            SingletonServiceHelper<JunkShredderService, IJunkShredderService>.StopServer();
            SingletonServiceHelper<StartupProgramsService, IStartupProgramService>.StopServer();
            SingletonServiceHelper<FirewallService, IFirewallService>.StopServer();

            LogC.Flush();

            _status.dwCurrentState = ServiceState.SERVICE_STOPPED;
            SetServiceStatus(this.ServiceHandle, ref _status);
        }
    }
}
