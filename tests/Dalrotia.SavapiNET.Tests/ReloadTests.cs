/*
 * Tests for reloading the engine and for running the signed updater. The reload test runs the
 * engine from a copy of the deployed folder. After the copy's signature file gets an extra
 * signature under a newer version, it checks that ReloadEngine raises EngineReloaded, moves the
 * old engine into a Savapi.reload-* folder, and under Automatic handling lets existing scanners
 * detect the new content. The update test signs avupdate.exe with throwaway certificates made by
 * openssl and osslsigncode, checks that UpdateEngine refuses unsigned, wrongly signed and altered
 * updaters, and then checks its results and reloads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

namespace Dalrotia.SavapiNET.Tests
{
    public class ReloadTests
    {
        /// <summary>
        /// The signature line is appended to the signature file, not substituted, so the deployed
        /// signatures stay. NewContent is the file content the tests expect to be detected once the
        /// added signature is loaded.
        /// </summary>
        private const string NewSignature = "sig W32/StandIn.Reloaded none no 5354414e442d494e2d52454c4f41444544\n";
        private const string NewContent = "STAND-IN-RELOADED";

        /// <summary>
        /// A copy of the deployed engine folder, so that a test may change its files.
        /// </summary>
        private static string CopyEngine(string folder)
        {
            // Files are copied flat, without subfolders. BinPath is built with a backslash, which
            // is turned into a slash before listing the folder.
            var copy = Path.Combine(folder, "Savapi");
            Directory.CreateDirectory(copy);
            foreach (var file in Directory.GetFiles(Engine.BinPath.Replace('\\', '/')))
            {
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            }
            return copy;
        }

        private static void AddSignature(string folder, string version)
        {
            var vdf = Path.Combine(folder, "savapi.vdf");
            File.WriteAllText(vdf, File.ReadAllText(vdf).Replace("version 8.19.44.12", "version " + version) + NewSignature);
        }

        /// <summary>
        /// Puts the deployed signature file, with the new signature under the given version, into
        /// the update folder.
        /// </summary>
        private static void OfferUpdate(string update, string version)
        {
            // Each offer starts again from the deployed signature file, overwriting the previous
            // one, so the update folder carries only the version given here.
            File.Copy(Path.Combine(Engine.BinPath.Replace('\\', '/'), "savapi.vdf"), Path.Combine(update, "savapi.vdf"), true);
            AddSignature(update, version);
        }

        private static ScanStatus Scan(Scanner scanner, string file)
        {
            // status starts as Error, so a scan that reports no file status reads as Error. The
            // handler is detached afterwards so later scans do not change the value.
            var status = ScanStatus.Error;
            EventHandler<FileStatusEventArgs> handler = (sender, e) => status = e.FileStatusData.ScanAnswer;
            scanner.OnReportFileStatus += handler;
            scanner.ScanFile(file);
            scanner.OnReportFileStatus -= handler;
            return status;
        }

        [Theory]
        [InlineData(EngineReloadHandling.Automatic)]
        [InlineData(EngineReloadHandling.Manual)]
        public void ReloadEngineMovesTheEngineAndReloadsScanners(EngineReloadHandling handling)
        {
            using (var engine = new Engine())
            {
                // Engine's own initialization is replaced by one on a writable copy with the
                // chosen reload handling; Engine.Dispose still uninitializes at the end.
                Savapi.Uninitialize();
                var engineFolder = CopyEngine(engine.Folder);
                Savapi.Initialize(new SavapiGlobalInitProperties { ProductId = 1, EngineDirectoryPath = engineFolder, VdfsDirectoryPath = engineFolder }, ProtectionCloud.Disabled, OnAccessScan.Disabled, handling);
                var reloaded = 0;
                EventHandler<EventArgs> onReloaded = (sender, e) => reloaded++;
                Savapi.EngineReloaded += onReloaded;
                try
                {
                    // The handler count is taken before the scanner exists, so that after the
                    // scanner is disposed the count can be compared with this one.
                    var handlers = Savapi.EngineReloaded.GetInvocationList().Length;
                    using (var scanner = Savapi.CreateScanner())
                    {
                        var file = engine.Write("new.exe", NewContent);
                        scanner.Options.ScanProgress = true;
                        Assert.Equal(ScanStatus.Clean, Scan(scanner, file));

                        AddSignature(engineFolder, "8.19.45.0");
                        Savapi.ReloadEngine();
                        Assert.Equal(1, reloaded);
                        // The engine in use is moved aside into exactly one Savapi.reload-* folder
                        // under the test folder.
                        var moved = Assert.Single(Directory.GetDirectories(engine.Folder, "Savapi.reload-*"));
                        Assert.Equal(handling == EngineReloadHandling.Automatic ? ScanStatus.Infected : ScanStatus.Clean, Scan(scanner, file));
                        Assert.True(scanner.Options.ScanProgress);
                        Assert.Equal(new Version(handling == EngineReloadHandling.Automatic ? "8.19.45.0" : "8.19.44.12"), scanner.Options.VdfVersion);

                        // The next reload runs from a new folder and removes the older one.
                        Savapi.ReloadEngine();
                        Assert.NotEqual(moved, Assert.Single(Directory.GetDirectories(engine.Folder, "Savapi.reload-*")));

                        // The test folder holds no signature file, so this reload fails with
                        // VdfNotFound. The count stays at 2 over three calls, so the failed reload
                        // raised no EngineReloaded.
                        var e = Assert.Throws<SavapiException>(() => Savapi.ReloadEngine(new SavapiGlobalInitProperties { EngineDirectoryPath = engine.Folder, VdfsDirectoryPath = engine.Folder }));
                        Assert.Equal(Status.VdfNotFound, e.Code);
                        Assert.Equal(2, reloaded);
                    }
                    // A disposed scanner no longer listens for reloads.
                    Assert.Equal(handlers, Savapi.EngineReloaded.GetInvocationList().Length);
                }
                finally
                {
                    Savapi.EngineReloaded -= onReloaded;
                }
            }
        }

        /// <summary>
        /// Standard error is read to the end before waiting, so a full pipe cannot stall the child
        /// process. A non-zero exit fails the assertion, with the program's error text as the
        /// message.
        /// </summary>
        private static void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, program + ": " + error);
            }
        }

        /// <summary>
        /// A throwaway certificate with the given name, and its key.
        /// </summary>
        private static X509Certificate2 MakeCertificate(string folder, string name, out string key)
        {
            // openssl writes an unencrypted RSA key and a self-signed certificate, valid for two
            // days, with the given name as CN. The key path is handed back for signing.
            key = Path.Combine(folder, name + ".key");
            var certificateFile = Path.Combine(folder, name + ".pem");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj \"/CN=" + name + "\" -keyout \"" + key + "\" -out \"" + certificateFile + "\"");
            return new X509Certificate2(certificateFile);
        }

        private static void Sign(string updater, string key)
        {
            // The previous output is deleted and the updater is signed again from the .unsigned
            // original, so every signing starts from the same bytes. The certificate is found
            // beside the key by swapping .key for .pem.
            File.Delete(updater);
            var certificateFile = Path.ChangeExtension(key, ".pem");
            Run("osslsigncode", "sign -certs \"" + certificateFile + "\" -key \"" + key + "\" -in \"" + updater + ".unsigned\" -out \"" + updater + "\"");
        }

        [Fact]
        public void UpdateEngineRunsOnlyASignedUpdaterAndReloads()
        {
            using (var engine = new Engine())
            {
                Savapi.Uninitialize();
                var sdk = CopyEngine(engine.Folder);
                Savapi.SavapiSdkBinPath = sdk;
                Savapi.Initialize(1);
                var results = new List<UpdateResult>();
                var reloaded = new ManualResetEventSlim();
                EventHandler<UpdateFinishedEventArgs> onFinished = (sender, e) => { lock (results) results.Add(e.UpdateResult); };
                EventHandler<EventArgs> onReloaded = (sender, e) => reloaded.Set();
                Savapi.Updater.UpdateFinished += onFinished;
                Savapi.EngineReloaded += onReloaded;
                // Throwaway certificates, trusted only for this test: one named "Dalrotia", and one
                // whose name merely holds it.
                string key, otherKey;
                var certificate = MakeCertificate(engine.Folder, "Dalrotia", out key);
                var other = MakeCertificate(engine.Folder, "Not Dalrotia", out otherKey);
                // The current user's Root store is opened read-write so both certificates can be
                // added now and removed in finally.
                var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    // The deployed updater carries no signature, so UpdateEngine throws and no
                    // result is reported.
                    Assert.Throws<InvalidProgramException>(() => Savapi.Updater.UpdateEngine());
                    Assert.Empty(results);

                    var updater = Path.Combine(sdk, "avupdate.exe");
                    // The unsigned original is kept as .unsigned, and Sign always produces
                    // avupdate.exe from it.
                    File.Move(updater, updater + ".unsigned");
                    store.Add(certificate);
                    store.Add(other);
                    // Signed with the certificate whose name only contains Dalrotia, the updater
                    // is still refused, even though both certificates are now trusted.
                    Sign(updater, otherKey);
                    Assert.Throws<InvalidProgramException>(() => Savapi.Updater.UpdateEngine());

                    // Changed after signing.
                    Sign(updater, key);
                    var bytes = File.ReadAllBytes(updater);
                    // Flipping one bit after signing no longer matches the signature, so the
                    // updater is refused.
                    bytes[0x300] ^= 1;
                    File.WriteAllBytes(updater, bytes);
                    Assert.Throws<InvalidProgramException>(() => Savapi.Updater.UpdateEngine());

                    Sign(updater, key);
                    var update = Path.Combine(sdk, "update");
                    Directory.CreateDirectory(update);
                    OfferUpdate(update, "8.19.45.0");

                    Savapi.Updater.UpdateEngine();
                    Assert.True(reloaded.Wait(30000));
                    Assert.Equal(UpdateResult.Success, results.First());
                    using (var scanner = Savapi.CreateScanner())
                    {
                        Assert.Equal(ScanStatus.Infected, Scan(scanner, engine.Write("new.exe", NewContent)));
                    }

                    results.Clear();
                    Savapi.Updater.UpdateEngine();
                    Assert.True(SpinWait.SpinUntil(() => results.Count > 0, 30000));
                    Assert.Equal(UpdateResult.NothingToUpdate, results[0]);

                    // A reload that fails, here for an engine folder without signatures, does not
                    // stop the next update's reload.
                    Savapi.Uninitialize();
                    // The engine folder here is empty while the signatures come from the SDK copy.
                    // The update itself still reports Success, but no EngineReloaded arrives
                    // within one second.
                    Savapi.Initialize(new SavapiGlobalInitProperties { ProductId = 1, EngineDirectoryPath = Directory.CreateDirectory(Path.Combine(engine.Folder, "engine")).FullName, VdfsDirectoryPath = sdk }, ProtectionCloud.Disabled, OnAccessScan.Disabled, EngineReloadHandling.Automatic);
                    OfferUpdate(update, "8.19.46.0");
                    results.Clear();
                    reloaded.Reset();
                    Savapi.Updater.UpdateEngine();
                    Assert.True(SpinWait.SpinUntil(() => results.Count > 0, 30000));
                    Assert.Equal(UpdateResult.Success, results[0]);
                    Assert.False(reloaded.Wait(1000));

                    Savapi.Uninitialize();
                    Savapi.Initialize(1);
                    OfferUpdate(update, "8.19.47.0");
                    Savapi.Updater.UpdateEngine();
                    Assert.True(reloaded.Wait(30000));
                }
                finally
                {
                    // The certificates leave the trusted Root store, and the static handlers and
                    // bin path are put back, whichever assertion failed.
                    store.Remove(other);
                    store.Remove(certificate);
                    store.Close();
                    Savapi.Updater.UpdateFinished -= onFinished;
                    Savapi.EngineReloaded -= onReloaded;
                    Savapi.SavapiSdkBinPath = Engine.BinPath;
                }
            }
        }
    }
}
