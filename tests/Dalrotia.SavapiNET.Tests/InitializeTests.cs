/*
 * Tests for the static Savapi lifecycle: initializing and uninitializing, the status each bad
 * setting fails with, the versions and information a scanner's options report, engine log messages
 * filtered by level, and malware-name extraction. Savapi's state is static and shared by every
 * test. Each test therefore either works inside an Engine or puts the static settings back in a
 * finally block. Engine's Dispose uninitializes only if Savapi is still initialized, then deletes
 * the test folder.
 */
using System;
using System.IO;
using Xunit;

namespace Dalrotia.SavapiNET.Tests
{
    public class InitializeTests
    {
        [Fact]
        public void InitializeAndUninitialize()
        {
            // Engine initializes with product id 1, so GlobalInitProperties must report 1.
            // Uninitializing inside the using block is allowed because Engine.Dispose checks
            // IsInitialized first.
            using (new Engine())
            {
                Assert.True(Savapi.IsInitialized);
                Assert.Equal(1u, Savapi.GlobalInitProperties.ProductId);
                Savapi.Uninitialize();
                Assert.False(Savapi.IsInitialized);
            }

            // The second round initializes without Engine, passing a properties object directly.
            // Assert.Same checks that this very instance is kept, and the next assertion checks
            // that the reload handling passed in is stored.
            var properties = new SavapiGlobalInitProperties { ProductId = 7 };
            Savapi.Initialize(properties, ProtectionCloud.Enabled, OnAccessScan.Enabled, EngineReloadHandling.Manual);
            Assert.Same(properties, Savapi.GlobalInitProperties);
            Assert.Equal(EngineReloadHandling.Manual, Savapi.EngineReloadHandling);
            // A scanner can only be created while Savapi is initialized, so it is disposed before
            // the final Uninitialize.
            using (var scanner = Savapi.CreateScanner())
            {
                Assert.Equal(5, scanner.Options.SavapiVersion.Major);
            }
            Savapi.Uninitialize();
            Assert.False(Savapi.IsInitialized);
        }

        [Fact]
        public void WrongSettingsFail()
        {
            // One empty temp folder serves three failures: it holds no SDK binaries, giving
            // FileNotFoundException; a subfolder of it that does not exist serves as the engine
            // path; and it holds no signature files when used as the VDF folder.
            var empty = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            try
            {
                Savapi.SavapiSdkBinPath = empty;
                Assert.Throws<FileNotFoundException>(() => Savapi.Initialize(1));

                // The real bin path is restored before the later cases, so their failures come
                // from the properties and not from the SDK lookup.
                Savapi.SavapiSdkBinPath = Engine.BinPath;
                var missingEngine = new SavapiGlobalInitProperties { ProductId = 1, EngineDirectoryPath = Path.Combine(empty, "missing") };
                var e = Assert.Throws<SavapiException>(() => Savapi.Initialize(missingEngine, ProtectionCloud.Disabled, OnAccessScan.Disabled, EngineReloadHandling.Automatic));
                Assert.Equal(Status.EngineNotFound, e.Code);

                var noSignatures = new SavapiGlobalInitProperties { ProductId = 1, VdfsDirectoryPath = empty };
                e = Assert.Throws<SavapiException>(() => Savapi.Initialize(noSignatures, ProtectionCloud.Disabled, OnAccessScan.Disabled, EngineReloadHandling.Automatic));
                Assert.Equal(Status.VdfNotFound, e.Code);

                // After every failed Initialize nothing is initialized, so creating a scanner
                // reports NotInitialized.
                e = Assert.Throws<SavapiException>(() => Savapi.CreateScanner());
                Assert.Equal(Status.NotInitialized, e.Code);
            }
            finally
            {
                // The bin path is static and shared with the other tests, so it is restored even
                // when an assertion throws.
                Savapi.SavapiSdkBinPath = Engine.BinPath;
                Directory.Delete(empty, true);
            }
        }

        [Fact]
        public void VersionsAndInformation()
        {
            using (new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                Assert.Equal(new Version(5, 3, 4, 12), Savapi.Version);
                Assert.Equal(Savapi.Version, scanner.Options.SavapiVersion);
                Assert.Equal(8, scanner.Options.SavapiEngineVersion.Major);
                Assert.Equal(new Version(8, 19, 44, 12), scanner.Options.VdfVersion);
                Assert.Equal(new DateTime(2026, 12, 1), scanner.Options.VdfExpirationData);
                Assert.Equal(3u, scanner.Options.VdfNumberOfSignatures);
                Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), scanner.Options.SavapiProcessId);
                // SelectableDetect is the decimal string of the enabled category bits. It starts
                // at 0, and enabling Adwertisement alone gives 1 << 11 = 2048, which reads back as
                // the string 2048.
                Assert.Equal("0", scanner.Options.SelectableDetect);
                scanner.Options.EnableCategory(DetectionCategory.Adwertisement, true);
                Assert.Equal((1 << 11).ToString(), scanner.Options.SelectableDetect);
                // No licence here: the expiry option answers nothing, which reads as never expiring.
                Assert.Equal(DateTime.MaxValue, scanner.Options.SavapiExpirationData);
            }
        }

        [Fact]
        public void EngineLogReachesSubscribersAtAndAboveLevel()
        {
            // The logger event is static, so the handler would also see messages from every other
            // Savapi user in the process; it is detached in finally.
            var messages = new System.Collections.Generic.List<LoggerEventArgs>();
            EventHandler<LoggerEventArgs> handler = (sender, e) => messages.Add(e);
            using (var engine = new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                var clean = engine.Write("clean.txt", "clean");
                var infected = engine.Write("eicar.com", Engine.Eicar);
                // At Debug level, scanning the clean file must log at least one Debug message that
                // contains its path.
                Savapi.LogLevel = LoggingLevel.Debug;
                Savapi.OnLoggerMessage += handler;
                try
                {
                    scanner.ScanFile(clean);
                    Assert.Contains(messages, m => m.LoggingLevel == LoggingLevel.Debug && m.Message.Contains(clean));

                    messages.Clear();
                    // Raising the level to Alert filters out everything from the clean scan. Only
                    // the infected file's detection must then arrive, as a single Alert message
                    // that names the Eicar signature.
                    Savapi.LogLevel = LoggingLevel.Alert;
                    scanner.ScanFile(clean);
                    scanner.ScanFile(infected);
                    var alert = Assert.Single(messages);
                    Assert.Equal(LoggingLevel.Alert, alert.LoggingLevel);
                    Assert.Contains("Eicar-Test-Signature", alert.Message);
                }
                finally
                {
                    // The level and the handler are static, so both are reset for the later tests;
                    // the level is set back to Warning.
                    Savapi.OnLoggerMessage -= handler;
                    Savapi.LogLevel = LoggingLevel.Warning;
                }
            }
        }

        [Fact]
        public void MalwareNames()
        {
            using (var engine = new Engine())
            {
                // Extraction writes malware_names.dat into the given folder, and its text must
                // equal what GetMalwareNamesFile returns.
                Savapi.ExtractMalwareNames(engine.Folder);
                var extracted = File.ReadAllText(Path.Combine(engine.Folder, "malware_names.dat"));
                Assert.Contains("Eicar-Test-Signature", extracted);
                Assert.Equal(extracted, Savapi.GetMalwareNamesFile());

                // A target folder that does not exist is not created; the call fails with
                // DirNotExists.
                var e = Assert.Throws<SavapiException>(() => Savapi.ExtractMalwareNames(Path.Combine(engine.Folder, "missing")));
                Assert.Equal(Status.DirNotExists, e.Code);
            }
        }
    }
}
