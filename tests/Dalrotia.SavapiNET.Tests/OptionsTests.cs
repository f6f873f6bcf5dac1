/*
 * Tests for scanner options and for the scanner pool. Every option must read back the value that
 * was set, and category signatures must count only while their category is enabled. A ScannerPool
 * of three scanners must spread a directory scan over its agents and pass on their events with the
 * scanner as sender. AbortScan must drop the work still queued. Results are collected through
 * OnReportFileStatus handlers, which the pool may call from several threads, so the shared lists
 * are locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Dalrotia.SavapiNET.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void EveryOptionReadsBackWhatWasSet()
        {
            using (new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                var options = scanner.Options;
                // Archive scanning starts enabled and is switched off. Every value set below is
                // read back afterwards, one assertion per option.
                Assert.True(options.ScanArchive);
                options.ScanArchive = false;
                options.ArchiveMaxSize = 1048576;
                options.ArchiveMaxRecursion = 3;
                options.ArchiveMaxRatio = 100;
                options.ArchiveMaxCount = 42;
                options.ReportEncryptedMime = true;
                options.MailboxScan = true;
                options.HeuristicMacroDetection = false;
                options.HeuristicLevel = HeuristicDetectionLevels.High;
                // Longer than the first 32-character read, so the value is read again into a larger buffer.
                var temp = "/tmp/" + new string('t', 100);
                options.TempDirectory = temp;
                options.ScanTimeout = 30;
                options.Repair = true;
                options.ScanMode = "1";
                options.MimeScan = true;
                options.PgpScan = true;
                options.ScanProgress = true;
                options.ApcScanTimeout = 5000;

                Assert.False(options.ScanArchive);
                Assert.Equal(1048576u, options.ArchiveMaxSize);
                Assert.Equal(3u, options.ArchiveMaxRecursion);
                Assert.Equal(100u, options.ArchiveMaxRatio);
                Assert.Equal(42u, options.ArchiveMaxCount);
                Assert.True(options.ReportEncryptedMime);
                Assert.True(options.MailboxScan);
                Assert.False(options.HeuristicMacroDetection);
                Assert.Equal(HeuristicDetectionLevels.High, options.HeuristicLevel);
                Assert.Equal(temp, options.TempDirectory);
                Assert.Equal(30u, options.ScanTimeout);
                Assert.True(options.Repair);
                Assert.Equal("1", options.ScanMode);
                Assert.True(options.MimeScan);
                Assert.True(options.PgpScan);
                Assert.True(options.ScanProgress);
                Assert.Equal(5000u, options.ApcScanTimeout);

                // Each notify category is checked as disabled and then enabled, one at a time. If
                // enabling one category also turned on another, that later category's first
                // IsFalse check would fail.
                foreach (NotifyCategory category in Enum.GetValues(typeof(NotifyCategory)))
                {
                    Assert.False(options.IsNotifyEnabled(category));
                    options.EnableNotify(category, true);
                    Assert.True(options.IsNotifyEnabled(category));
                }
            }
        }

        [Fact]
        public void CategorySignaturesCountOnlyWhileEnabled()
        {
            using (var engine = new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                var results = new List<FileStatusData>();
                scanner.OnReportFileStatus += (sender, e) => results.Add(e.FileStatusData);
                var adware = engine.Write("adware.exe", "STAND-IN-ADWARE-BANNER-PATTERN");
                // All categories start disabled, and each has a non-empty description;
                // Adwertisement's is Adware.
                var categories = Enum.GetValues(typeof(DetectionCategory)).Cast<DetectionCategory>().ToList();

                Assert.All(categories, c => Assert.False(scanner.Options.IsCategoryEnabled(c)));
                Assert.Equal("Adware", scanner.Options.GetDescription(DetectionCategory.Adwertisement));
                Assert.All(categories, c => Assert.NotEmpty(scanner.Options.GetDescription(c)));
                // The same file is scanned three times: disabled, enabled, then disabled again.
                // The results must be Clean, Infected, Clean, and the middle result carries the
                // malware name and type.
                scanner.ScanFile(adware);
                scanner.Options.EnableCategory(DetectionCategory.Adwertisement, true);
                Assert.True(scanner.Options.IsCategoryEnabled(DetectionCategory.Adwertisement));
                scanner.ScanFile(adware);
                scanner.Options.EnableCategory(DetectionCategory.Adwertisement, false);
                scanner.ScanFile(adware);

                Assert.Equal(new[] { ScanStatus.Clean, ScanStatus.Infected, ScanStatus.Clean }, results.Select(r => r.ScanAnswer).ToArray());
                Assert.Equal("ADWARE/StandIn.Banner", results[1].MalwareInfo.Name);
                Assert.Equal("ADWARE", results[1].MalwareInfo.Type);

                // EnableAllCategories is checked against the full list of enum values.
                scanner.Options.EnableAllCategories();
                Assert.All(categories, c => Assert.True(scanner.Options.IsCategoryEnabled(c)));
            }
        }

        [Fact]
        public void ScannerPoolScansInParallelAndForwardsEvents()
        {
            using (var engine = new Engine())
            {
                var scanners = new List<Scanner>();
                // The factory records each scanner the pool creates, so the test can check event
                // senders and dispose the scanners afterwards. The pool is asked for three.
                var pool = new ScannerPool(3, () => { var scanner = Savapi.CreateScanner(); scanners.Add(scanner); return scanner; });
                var results = new List<FileStatusData>();
                var senders = new HashSet<object>();
                var errors = new List<ErrorEventArgs>();
                pool.OnReportFileStatus += (sender, e) => { lock (results) { results.Add(e.FileStatusData); senders.Add(sender); } };
                pool.OnReportError += (sender, e) => errors.Add(e);
                // Thirty files are spread over four subfolders, d0 to d3. i % 10 == 0 makes files
                // 0, 10 and 20 infected, so three Infected results are expected.
                for (var i = 0; i < 30; i++)
                {
                    engine.Write(Path.Combine("tree", "d" + i % 4, "f" + i), i % 10 == 0 ? Engine.Eicar : "clean");
                }

                // An option set through the pool must reach every pooled scanner.
                pool.Options.ScanProgress = true;
                Assert.True(pool.Options.ScanProgress);
                Assert.All(scanners, scanner => Assert.True(scanner.Options.ScanProgress));

                // The results are awaited by polling for up to 5000 ms. Assert.Subset requires
                // every sender to be one of the pooled scanners, not the pool itself.
                pool.ScanDirectory(Path.Combine(engine.Folder, "tree"));
                SpinWait.SpinUntil(() => results.Count == 30, 5000);
                Assert.Equal(30, results.Count);
                Assert.Equal(3, results.Count(r => r.ScanAnswer == ScanStatus.Infected));
                Assert.Subset(new HashSet<object>(scanners), senders);

                // A missing directory does not throw to the caller. It arrives as a single error
                // event that carries a DirectoryNotFoundException.
                pool.ScanDirectory(Path.Combine(engine.Folder, "missing"));
                Assert.IsType<DirectoryNotFoundException>(Assert.Single(errors).Exception);

                // AbortScan empties the queue: with every agent held in a handler, the queued
                // files are dropped, and the next ScanFile call is skipped as well.
                results.Clear();
                // This second handler counts each agent and then blocks it on release. Seven
                // queued scans with three agents leave three agents held and four scans still
                // queued.
                var release = new ManualResetEventSlim();
                var held = 0;
                pool.OnReportFileStatus += (sender, e) => { Interlocked.Increment(ref held); release.Wait(); };
                var file = engine.Write("one.com", Engine.Eicar);
                for (var i = 0; i < 7; i++)
                {
                    pool.EnqueueScan(file);
                }
                // The held agents have already run the first handler, so their three results are
                // in. After release, neither the aborted queue nor the skipped ScanFile adds any
                // result, which leaves exactly 3.
                Assert.True(SpinWait.SpinUntil(() => held == 3, 5000));
                pool.AbortScan();
                Assert.Equal(Status.Success, pool.ScanFile(file));
                release.Set();
                pool.ScanDirectory(Path.Combine(engine.Folder, "missing"));
                Assert.Equal(3, results.Count);
                // After that one skipped call the pool scans again: the next ScanFile brings the
                // count to 4.
                pool.ScanFile(file);
                SpinWait.SpinUntil(() => results.Count == 4, 5000);
                Assert.Equal(4, results.Count);

                // Dispose returns once every agent has stopped.
                pool.Dispose();
                // The scanners came from the test's factory, so the test disposes them itself once
                // the pool has stopped.
                scanners.ForEach(scanner => scanner.Dispose());
            }
        }
    }
}
