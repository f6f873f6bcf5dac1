/*
 * Tests for on-access scanning and for the order its calls must follow. Each on-access instance is
 * announced through the static OnAccessScannerInitCallback. The test hooks each instance's scanner
 * so it can decide the action on every file result. The calls must run in this order: initialize
 * with on-access enabled, create the scanners, start, stop. The second test checks the status that
 * each out-of-order call fails with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace Dalrotia.SavapiNET.Tests
{
    public class OnAccessTests
    {
        [Fact]
        public void OnAccessScanningAppliesTheVerdict()
        {
            var scanners = new List<Scanner>();
            var detections = new List<string>();
            // The callback runs for each instance that OnAccessCreateScanners makes. Each result
            // handler records the file and sets ActionToTake to delete, which is how the infected
            // file disappears below. detections is locked because results may arrive on other
            // threads.
            EventHandler<OnAccessInstanceEventArgs> onInit = (sender, e) =>
            {
                scanners.Add(e.scanner);
                e.scanner.OnAccessFileResult += (s, result) =>
                {
                    lock (detections) detections.Add(result.OnAccessFileResult.Filename);
                    result.ActionToTake = SAVAPI_OA_SCAN_RESULT.SAVAPI_OA_RESULT_DELETE;
                };
            };
            Savapi.OnAccessScannerInitCallback += onInit;
            try
            {
                using (var engine = new Engine(onAccessScan: OnAccessScan.Enabled))
                {
                    var watched = Path.Combine(engine.Folder, "watched");
                    Directory.CreateDirectory(watched);
                    // SAVAPI_OA_WATCH names the folder that is watched. It is cleared in finally,
                    // because the environment variable would otherwise outlive the test.
                    Environment.SetEnvironmentVariable("SAVAPI_OA_WATCH", watched);

                    Savapi.OnAccessCreateScanners();
                    // Sixteen instances are expected, and the callback must hand each of them a
                    // non-null scanner.
                    Assert.Equal(16, scanners.Count);
                    Assert.DoesNotContain(null, scanners);
                    // After a reload, a scan through an on-access scanner keeps the instance that
                    // the on-access side owns.
                    Savapi.ReloadEngine(Savapi.GlobalInitProperties);
                    // Every on-access scanner scans once after the reload, which shows it still
                    // works.
                    scanners.ForEach(scanner => scanner.ScanFile(engine.Write("scanned.txt", "clean")));
                    Savapi.OnAccessStartScan();
                    var clean = engine.Write(Path.Combine("watched", "clean.txt"), "clean");
                    var infected = engine.Write(Path.Combine("watched", "eicar.com"), Engine.Eicar);
                    // The test polls for up to 5000 ms until the infected file has been deleted.
                    // Only the infected path may then be in detections, so no result is recorded
                    // for the clean file.
                    Assert.True(SpinWait.SpinUntil(() => !File.Exists(infected), 5000));
                    Savapi.OnAccessStopScan();

                    Assert.Equal(new[] { infected }, detections);
                    Assert.True(File.Exists(clean));

                    // Stopped: a new file is left alone.
                    var later = engine.Write(Path.Combine("watched", "later.com"), Engine.Eicar);
                    // The short wait gives a running scan the chance to act. The file still being
                    // there shows that stopping took effect.
                    Thread.Sleep(200);
                    Assert.True(File.Exists(later));
                }
            }
            finally
            {
                Savapi.OnAccessScannerInitCallback -= onInit;
                Environment.SetEnvironmentVariable("SAVAPI_OA_WATCH", null);
            }
        }

        [Fact]
        public void OutOfOrderCallsFailWithTheirStatus()
        {
            // code runs an action that must throw SavapiException and returns that exception's
            // status.
            Func<Action, Status> code = action => Assert.Throws<SavapiException>(action).Code;
            using (new Engine())
            {
                // When on-access was not enabled at Initialize, both create and start report
                // OANotInitialized.
                Assert.Equal(Status.OANotInitialized, code(Savapi.OnAccessCreateScanners));
                Assert.Equal(Status.OANotInitialized, code(Savapi.OnAccessStartScan));
            }
            // An instance left without a scanner is passed over when on-access shuts down.
            EventHandler<OnAccessInstanceEventArgs> noScanner = (sender, e) => e.scanner = null;
            // This handler nulls every instance's scanner. It is removed inside the using block,
            // but the instances made while it was attached stay without scanners until
            // Engine.Dispose shuts them down.
            Savapi.OnAccessScannerInitCallback += noScanner;
            using (new Engine(onAccessScan: OnAccessScan.Enabled))
            {
                // The order is checked step by step: start before create gives
                // OANoInstancesCreated, a second create gives OAInstancesCreated, stop before
                // start gives OANoScanInProgress, and a second start gives OAScanInProgress.
                Assert.Equal(Status.OANoInstancesCreated, code(Savapi.OnAccessStartScan));
                Savapi.OnAccessCreateScanners();
                Assert.Equal(Status.OAInstancesCreated, code(Savapi.OnAccessCreateScanners));
                Assert.Equal(Status.OANoScanInProgress, code(Savapi.OnAccessStopScan));
                Savapi.OnAccessStartScan();
                Assert.Equal(Status.OAScanInProgress, code(Savapi.OnAccessStartScan));
                Savapi.OnAccessStopScan();
                Savapi.OnAccessScannerInitCallback -= noScanner;
            }
        }
    }
}
