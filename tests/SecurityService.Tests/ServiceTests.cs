/*
 * Runs the service as a separate Mono process and checks it from outside: the state lines on
 * standard error, the log file, the exit code and the crash-report folder. Start launches a
 * program with standard error collected into a shared list, StartService wraps it with
 * mono-service for a given folder and lock file, and States picks out the SERVICE_ lines. Tests
 * share files under the binary folder, such as logs and crash-reports, which is why parallel test
 * runs are turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecurityService.Tests
{
    public class ServiceTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

        /// <summary>
        /// Starts a program under Mono in the given folder and collects what it writes to standard error.
        /// </summary>
        private static Process Start(string program, string arguments, string folder, List<string> errors)
        {
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, WorkingDirectory = folder };
            // MONO_IOMAP=all makes Mono ignore case and separator differences in file paths.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = Process.Start(startInfo);
            // The handler runs on a reader thread, hence the lock; a null Data marks the end of
            // the stream and is dropped.
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (errors) errors.Add(e.Data); };
            // Reading begins only after the handler is attached, so no line is missed.
            process.BeginErrorReadLine();
            return process;
        }

        private static Process StartService(string folder, string lockFile, List<string> errors)
        {
            // --no-daemon keeps mono-service in the foreground so the test owns the process; -d
            // sets its directory and -l the lock file, whose contents StartAndStop passes to kill
            // as the process id.
            return Start("mono-service", "--no-daemon -d:" + folder + " -l:" + lockFile + " " + Path.Combine(folder, "SecurityService.exe"), folder, errors);
        }

        private static List<string> States(List<string> errors)
        {
            // Filtered under the reader's lock and copied to a new list, so callers get a stable
            // snapshot.
            lock (errors) return errors.Where(line => line.StartsWith("SERVICE_")).ToList();
        }

        [Fact]
        public void StartAndStop()
        {
            var log = Path.Combine(Bin, "logs", "service.log");
            // Deleting the old log makes the final check see only this run.
            File.Delete(log);
            // A fresh name per run keeps a leftover lock file from interfering.
            var lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lock");
            var errors = new List<string>();
            using (var service = StartService(Bin, lockFile, errors))
            {
                // Waits up to 30 seconds, and on failure the captured standard error becomes the
                // message.
                Assert.True(SpinWait.SpinUntil(() => States(errors).Contains("SERVICE_RUNNING"), 30000), string.Join("\n", errors));
                // mono-service sets up its signal handling once OnStart has returned.
                Thread.Sleep(2000);
                // kill with no signal option sends SIGTERM to the process id read from the lock
                // file.
                Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
                Assert.True(service.WaitForExit(30000));
                // The untimed wait after the timed one lets asynchronous error reading finish
                // before States is checked.
                service.WaitForExit();
            }

            Assert.Equal(new[] { "SERVICE_START_PENDING", "SERVICE_RUNNING", "SERVICE_STOP_PENDING", "SERVICE_STOPPED" }, States(errors));
            Assert.DoesNotContain("Exception", File.ReadAllText(log));
        }

        [Fact]
        public void StartFailsWithoutEngine()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Only top-level files are copied, not subfolders, and the test expects start to
                // fail with a load error.
                foreach (var file in Directory.GetFiles(Bin))
                {
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                }
                var errors = new List<string>();
                using (var service = StartService(folder, Path.Combine(folder, "service.lock"), errors))
                {
                    Assert.True(service.WaitForExit(30000));
                    Assert.NotEqual(0, service.ExitCode);
                }

                // The service never reaches RUNNING and exits with a non-zero code.
                Assert.Equal(new[] { "SERVICE_START_PENDING" }, States(errors));
                Assert.Contains("FileNotFoundException: The SAVAPI binary could not be loaded", File.ReadAllText(Path.Combine(folder, "logs", "service.log")));
            }
            finally
            {
                // Removes the copy even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void CrashIsLoggedAndReported()
        {
            var reports = Path.Combine(Bin, "crash-reports");
            if (Directory.Exists(reports))
            {
                // Old reports are removed so Assert.Single sees only the one from this run.
                Directory.Delete(reports, true);
            }
            var errors = new List<string>();
            // The test assembly itself is run under mono; its crash must still leave exit code 0
            // and exactly one report.
            using (var host = Start("mono", Path.Combine(Bin, "SecurityService.Tests.exe"), Bin, errors))
            {
                Assert.True(host.WaitForExit(30000));
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
            }

            var report = File.ReadAllLines(Assert.Single(Directory.GetFiles(reports)));
            Assert.Contains("Exception: System.InvalidOperationException", report);
            Assert.Contains("Message: crash after start", report);
            Assert.Contains("ApplicationVersion: 1.0.0.w", report);
            Assert.Contains("IsAnonymous: True", report);
            // The UUID line must have a value after its prefix.
            Assert.Contains(report, line => line.StartsWith("UUID: ") && line.Length > "UUID: ".Length);
            Assert.Contains("CustomData.Savapi: 5.3.4.12", report);
            Assert.Contains("CustomData.SavapiVDF: 8.19.44.12", report);
            Assert.Contains(report, line => line.StartsWith("CustomData.PlanName: "));
            Assert.Contains(report, line => line.StartsWith("CustomData.OS: Unix"));
            Assert.Contains("CustomData.Bitness: 64", report);
            Assert.Contains("crash after start", File.ReadAllText(Path.Combine(Bin, "logs", "service.log")));
        }
    }
}
