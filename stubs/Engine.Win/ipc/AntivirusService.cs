// Stand-in for the antivirus server of the outside library Engine.Win, through Dalrotia.SavapiNET:
// when created it initializes the engine and starts the realtime (on-access) scanner.
using Dalrotia.SavapiNET;

namespace Engine.Win.ipc.Antivirus
{
    public interface IAntivirusService
    {
        string GetApiVersion();

        string GetDefinitionVersion();

        void PauseRealtimeScanner();
    }

    public class AntivirusService : IAntivirusService
    {
        public AntivirusService()
        {
            Savapi.Initialize(1, ProtectionCloud.Disabled, OnAccessScan.Enabled);
            Savapi.OnAccessCreateScanners();
            Savapi.OnAccessStartScan();
        }

        public string GetApiVersion()
        {
            return Savapi.Version.ToString();
        }

        public string GetDefinitionVersion()
        {
            using (var scanner = Savapi.CreateScanner())
            {
                return scanner.Options.VdfVersion.ToString();
            }
        }

        public void PauseRealtimeScanner()
        {
            Savapi.OnAccessStopScan();
        }
    }
}
