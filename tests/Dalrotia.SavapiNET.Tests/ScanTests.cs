/*
 * Exercises the scanner's event-driven reporting by checking which events fire and what they
 * carry. Each test builds an Engine, whose folder holds the files the test writes, and a scanner
 * from Savapi.CreateScanner. It subscribes handlers that record event data into lists, then scans
 * and asserts on what was recorded. Collect is the shared file-status subscriber, and Zip packs
 * written files into an archive inside the engine folder. Handlers are attached before any scan,
 * since nothing is gathered without one, and both objects are disposed when each using block ends.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;

namespace Dalrotia.SavapiNET.Tests
{
    public class ScanTests
    {
        /// <summary>
        /// Subscribes at once and returns the list the handler fills, so reports appear in it as
        /// scans run; tests clear this same instance to reset what later asserts count.
        /// </summary>
        private static List<FileStatusData> Collect(IScanner scanner)
        {
            var results = new List<FileStatusData>();
            // The lock serialises additions in case reports arrive on more than one thread.
            scanner.OnReportFileStatus += (sender, e) => { lock (results) results.Add(e.FileStatusData); };
            return results;
        }

        private static string Zip(Engine engine, string name, CompressionLevel level, params string[] members)
        {
            var path = Path.Combine(engine.Folder, name);
            // ZipArchiveMode.Create needs the file not to exist yet, and disposing the archive
            // writes it out, so the path is returned only after the using block closes it.
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var member in members)
                {
                    // Entries are named by file name only, which is why members are later reported
                    // as the archive path plus " --> eicar.com".
                    archive.CreateEntryFromFile(member, Path.GetFileName(member), level);
                }
            }
            return path;
        }

        [Fact]
        public void ScanFileReportsInfectedCleanAndErrors()
        {
            using (var engine = new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                var results = Collect(scanner);
                var errors = new List<ErrorEventArgs>();
                scanner.OnReportError += (sender, e) => errors.Add(e);
                // Putting text before the signature checks detection when it is not at the start
                // of the file.
                var infected = engine.Write("eicar.com", "prefix " + Engine.Eicar);
                var clean = engine.Write("clean.txt", "nothing to see");

                Assert.Equal(Status.Success, scanner.ScanFile(infected));
                Assert.Equal(Status.Success, scanner.ScanFile(clean));
                // One report per ScanFile call in call order, so results[0] is the infected file
                // and results[1] the clean one.
                Assert.Equal(2, results.Count);
                Assert.Equal(ScanStatus.Infected, results[0].ScanAnswer);
                Assert.Equal("Eicar-Test-Signature", results[0].MalwareInfo.Name);
                Assert.Equal(infected, results[0].FileDetails.Name);
                Assert.Equal(Flags.LastFileNameDefault, results[0].Flags);
                Assert.Equal(ScanStatus.Clean, results[1].ScanAnswer);
                // A clean answer still carries a MalwareInfo object, only with a null Name.
                Assert.Null(results[1].MalwareInfo.Name);

                var missing = Path.Combine(engine.Folder, "missing.txt");
                // A missing file returns FileOpen instead of Success, raises one Io error naming
                // the path and adds no file-status report, so the count stays at 2.
                Assert.Equal(Status.FileOpen, scanner.ScanFile(missing));
                Assert.Equal(2, results.Count);
                Assert.Equal(ErrorCategory.Io, Assert.Single(errors).ErrorData.Category);
                Assert.Equal(missing, errors[0].ErrorData.FileDetails.Name);
            }
        }

        [Fact]
        public void PreScanCancelSkipsTheObject()
        {
            using (var engine = new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                var results = Collect(scanner);
                var seen = new List<string>();
                scanner.OnPreScan += (sender, e) =>
                {
                    seen.Add(e.PreScanData.FileDetails.Name);
                    // Cancel is set for every object: false lets the scan go on, true for skip.com
                    // suppresses its report although it has the same content as scan.com.
                    e.Cancel = e.PreScanData.FileDetails.Name.EndsWith("skip.com");
                };
                scanner.ScanFile(engine.Write("skip.com", Engine.Eicar));
                scanner.ScanFile(engine.Write("scan.com", Engine.Eicar));

                // Both files reach OnPreScan, but only scan.com yields a file-status report.
                Assert.Equal(2, seen.Count);
                Assert.EndsWith("scan.com", Assert.Single(results).FileDetails.Name);
            }
        }

        [Fact]
        public void ArchivesAreOpenedUnlessCancelled()
        {
            using (var engine = new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                var results = Collect(scanner);
                var archives = new List<OpenArchiveData>();
                var cancel = false;
                // The handler reads the captured cancel variable at call time, so changing it
                // later alters the next scan without subscribing again.
                scanner.OnArchiveOpen += (sender, e) => { archives.Add(e.OpenArchiveData); e.Cancel = cancel; };
                // Optimal compression deflates the members, which the cancelled-open case below
                // depends on.
                var zip = Zip(engine, "a.zip", CompressionLevel.Optimal, engine.Write("eicar.com", Engine.Eicar), engine.Write("clean.txt", "clean"));

                scanner.ScanFile(zip);
                Assert.Equal(zip, Assert.Single(archives).FileDetails.Name);
                // Members are reported first and the archive itself last, and the archive is
                // Infected because one of its members is.
                Assert.Equal(new[] { zip + " --> eicar.com", zip + " --> clean.txt", zip }, results.Select(r => r.FileDetails.Name).ToArray());
                Assert.Equal(new[] { ScanStatus.Infected, ScanStatus.Clean, ScanStatus.Infected }, results.Select(r => r.ScanAnswer).ToArray());
                Assert.Equal(FileType.InArchive, results[0].FileDetails.Type);
                // A member directly inside the archive reports Level 1.
                Assert.Equal(1u, results[0].FileDetails.Level);
                Assert.Equal(Flags.LastFileNameDefault, results[2].Flags);
                // The outer archive carries LastFileNameDefault while its first member does not.
                Assert.NotEqual(Flags.LastFileNameDefault, results[0].Flags);

                // A deflated member is not seen in the unopened archive.
                results.Clear();
                cancel = true;
                scanner.ScanFile(zip);
                // The handler still fires and is refused, and the archive yields a single Clean
                // report.
                Assert.Equal(ScanStatus.Clean, Assert.Single(results).ScanAnswer);

                // With ScanArchive off no archive is opened.
                results.Clear();
                archives.Clear();
                // Options live on the scanner, so this applies to every later scan with this
                // instance.
                scanner.Options.ScanArchive = false;
                scanner.ScanFile(zip);
                // Unlike the cancelled case, OnArchiveOpen is not raised at all, yet the archive
                // still gets its own report.
                Assert.Empty(archives);
                Assert.Equal(zip, Assert.Single(results).FileDetails.Name);
            }
        }

        [Fact]
        public void ProgressContentAndScanDetails()
        {
            using (var engine = new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                var progress = new List<string>();
                var content = new List<string>();
                var details = new List<ReportScanDetailsEventArgs>();
                scanner.OnReportProgress += (sender, e) => progress.Add(e.ReportProgressData.Message);
                scanner.OnReportContent += (sender, e) => content.Add(e.IFrameUrl);
                scanner.OnReportScanDetails += (sender, e) => details.Add(e);
                // The page holds an alert URL in text, an iframe src and the Eicar text, so one
                // file can feed content, details and status events.
                var page = engine.Write("page.html", "<html>see https://alert.example/a <IFRAME width=1 src=\"http://frame.example/x\"></iframe>" + Engine.Eicar);
                var repairable = engine.Write("repairable.exe", "STAND-IN-REPAIRABLE-VIRUS-PATTERN");

                scanner.ScanFile(page);
                scanner.ScanFile(repairable);
                // With default options progress and scan-details events stay silent, while the
                // iframe URL is still reported through OnReportContent.
                Assert.Empty(progress);
                Assert.Empty(details);
                Assert.Equal(new[] { "http://frame.example/x" }, content);

                // ScanProgress and the AlertUrl and Repair notify categories switch on the events
                // that were silent before.
                scanner.Options.ScanProgress = true;
                scanner.Options.EnableNotify(NotifyCategory.AlertUrl, true);
                scanner.Options.EnableNotify(NotifyCategory.Repair, true);
                scanner.ScanFile(page);
                scanner.ScanFile(repairable);
                // Each progress message is the scanned path, one per file here.
                Assert.Equal(new[] { page, repairable }, progress);
                // One detail per file in scan order: AlertUrl for the page, Repairable for the
                // other file.
                Assert.Equal(2, details.Count);
                Assert.Equal(ScanReportDetailsTypes.AlertUrl, details[0].ReportScanDetailsData.Type);
                Assert.Equal("https://alert.example/a", details[0].AlertUrl);
                Assert.Equal(page, details[0].FileDetails.Name);
                Assert.Equal(ScanReportDetailsTypes.Repairable, details[1].ReportScanDetailsData.Type);
                Assert.Equal("W32/StandIn.Repairable", details[1].MalwareInfo.Name);
                Assert.Equal(1u, details[1].MalwareInfo.Removable);
                Assert.Equal(repairable, details[1].FileDetails.Name);
            }
        }

        [Fact]
        public void ScanDirectoryWalksTheTreeAndAbortStopsIt()
        {
            using (var engine = new Engine())
            using (var scanner = Savapi.CreateScanner())
            {
                var results = Collect(scanner);
                var errors = new List<ErrorEventArgs>();
                scanner.OnReportError += (sender, e) => errors.Add(e);
                for (var i = 0; i < 20; i++)
                {
                    // Files go to d0, d1 and d2 by i % 3, each under a sub folder; i = 7 lands in
                    // d1 and is the only infected one.
                    engine.Write(Path.Combine("d" + i % 3, "sub", "f" + i), i == 7 ? Engine.Eicar : "clean");
                }

                scanner.ScanDirectory(engine.Folder);
                Assert.Equal(20, results.Count);
                Assert.Single(results, r => r.ScanAnswer == ScanStatus.Infected);

                // A missing directory is reported through OnReportError carrying a
                // DirectoryNotFoundException instead of being thrown.
                scanner.ScanDirectory(Path.Combine(engine.Folder, "missing"));
                Assert.IsType<DirectoryNotFoundException>(Assert.Single(errors).Exception);

                results.Clear();
                var abortAt = 3;
                // Added after the Collect handler, this one runs second, so when Count reaches 3
                // the third report is already stored.
                scanner.OnReportFileStatus += (sender, e) =>
                {
                    if (results.Count == abortAt)
                    {
                        // Setting abortAt to -1 makes the abort fire once, since Count never
                        // equals -1.
                        abortAt = -1;
                        // AbortScan runs on its own thread and is joined, so the request is in
                        // place before the handler returns to the walk.
                        var abort = new Thread(scanner.AbortScan);
                        abort.Start();
                        abort.Join();
                    }
                };
                scanner.ScanDirectory(engine.Folder);
                // Only the three reports made before the abort are kept.
                Assert.Equal(3, results.Count);

                // A later walk starts afresh.
                results.Clear();
                scanner.ScanDirectory(Path.Combine(engine.Folder, "d0"));
                // d0 holds i = 0, 3, 6, 9, 12, 15 and 18, hence 7 files.
                Assert.Equal(7, results.Count);
            }
        }
    }
}
