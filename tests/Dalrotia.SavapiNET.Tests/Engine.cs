using System;
using System.IO;
using Xunit;

// Savapi is static: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrotia.SavapiNET.Tests
{
    /// <summary>
    /// Initializes the stand-in engine deployed beside the tests and a folder for test files;
    /// Dispose uninitializes the engine and removes the folder.
    /// </summary>
    internal sealed class Engine : IDisposable
    {
        public const string Eicar = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
        public static readonly string BinPath = AppDomain.CurrentDomain.BaseDirectory + @"\Savapi";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "savapi-" + Guid.NewGuid().ToString("N"));

        public Engine(ProtectionCloud protectionCloud = ProtectionCloud.Disabled, OnAccessScan onAccessScan = OnAccessScan.Disabled)
        {
            Savapi.SavapiSdkBinPath = BinPath;
            Directory.CreateDirectory(Folder);
            Savapi.Initialize(1, protectionCloud, onAccessScan);
        }

        public string Write(string name, string content)
        {
            var path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            if (Savapi.IsInitialized)
            {
                Savapi.Uninitialize();
            }
            Directory.Delete(Folder, true);
        }
    }
}
