/*
 * Runs the engine update program as a hidden child process and reacts once it exits. The
 * parameterless overload first checks the program's signature, chain and signer name, then starts
 * it with fixed arguments. The exit is handled once, from whichever of the Exited event and an
 * immediate HasExited check gets there first. An exit code of -1 logs a reason built from the
 * update log, 0 starts an engine reload on the thread pool, and every exit raises UpdateFinished
 * with the code cast to UpdateResult.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Utilizr.Logging;
using Log = Utilizr.Logging.Log;

namespace Dalrotia.SavapiNET
{
    public class Updater
    {
        /// <summary>
        /// Id of the update whose reload is running, or 0 when none; only one reload runs at a
        /// time, and an update finishing meanwhile skips its reload.
        /// </summary>
        private int currentUpdateProcessId;

        public event EventHandler<UpdateFinishedEventArgs> UpdateFinished;

        public void UpdateEngine()
        {
            var programPath = Path.Combine(Savapi.SavapiSdkBinPath, "avupdate.exe");

            // A missing, unsigned or wrongly signed program throws here instead of being run.
            if (!IsDalrotiaSignedFile(programPath))
            {
                throw new InvalidProgramException("Avupdate.exe is corrupted or could not be found.");
            }

            UpdateEngine(programPath, "--config=avupdate-savapilib-engine.conf --check-product");
        }

        public void UpdateEngine(string programPath, string parameters)
        {
            // The working directory is the SDK bin path, while the failure path looks for the log
            // next to FileName instead.
            var startInfo = new ProcessStartInfo
            {
                FileName = programPath,
                Arguments = " " + parameters,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = Savapi.SavapiSdkBinPath,
                CreateNoWindow = true
            };

            var process = Process.Start(startInfo);

            // Process.Start returns null when no new process was started, which is turned into an
            // exception.
            if (process == null)
            {
                throw new Exception(string.Format("Could not start {0} {1}.", programPath, parameters));
            }


            // Exited is raised only when this is true, so it is set before the handler is
            // attached.
            process.EnableRaisingEvents = true;

            // Whichever of the Exited handler and the HasExited check below comes first handles
            // the exit; the other one leaves it.
            var handled = 0;
            process.Exited += (sender, args) =>
            {
                try
                {
                    // Exchange returns the previous value, so only the first caller to store 1
                    // sees 0 and handles the exit.
                    if (Interlocked.Exchange(ref handled, 1) == 0)
                    {
                        HandleUpdateFinished(sender as Process);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged instead of escaping the event handler.
                    Utilizr.Logging.Log.Exception("SAVAPI", ex);
                }
            };

            // Covers a process that had already exited before the handler was attached.
            if (process.HasExited && Interlocked.Exchange(ref handled, 1) == 0)
            {
                try
                {
                    HandleUpdateFinished(process);
                }
                catch (Exception ex)
                {
                    Utilizr.Logging.Log.Exception("SAVAPI", ex);
                }
            }
        }

        private void HandleUpdateFinished(Process updateProcess)
        {
            // Only -1 builds a failure reason; the log's whole content is appended when the file
            // exists.
            if (updateProcess.ExitCode == -1)
            {
                string reason = "An error occurred while running an av update.";
                try
                {
                    string logPath = Path.Combine(Path.GetDirectoryName(updateProcess.StartInfo.FileName), "avupdate.log");
                    if (File.Exists(logPath))
                    {
                        string logContent = File.ReadAllText(logPath);
                        reason = string.Format("{0}{1}Update log: {2}", reason, Environment.NewLine, logContent);
                    }
                    else
                    {
                        reason = string.Format("{0} Unable to get more information, log file {1} was not found.", reason, logPath);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading the log is folded into the reason, so the final log
                    // entry is still written.
                    reason = string.Format("{0} Failed to get update log's content: {1}", reason, ex.Message);
                    Utilizr.Logging.Log.Exception("SAVAPI", ex);
                }
                Utilizr.Logging.Log.Exception("SAVAPI", new Exception(reason));
            }

            if (updateProcess.ExitCode == 0)
            {
                // The reload runs on a pool thread, so UpdateFinished below can be raised before
                // the reload completes.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        // The id is stored only if the slot holds 0; if another reload holds it,
                        // this one returns without reloading.
                        if (Interlocked.CompareExchange(ref currentUpdateProcessId, updateProcess.Id, 0) != 0)
                        {
                            return;
                        }
                        try
                        {
                            // No reload is attempted while the library is not initialized.
                            if (Savapi.IsInitialized)
                            {
                                Savapi.ReloadEngine();
                            }
                        }
                        finally
                        {
                            // Cleared in finally, so a reload that throws does not block later
                            // ones.
                            Interlocked.Exchange(ref currentUpdateProcessId, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        Utilizr.Logging.Log.Exception("SAVAPI", ex);
                    }
                });
            }
			// Raised for every exit code, including ones with no named UpdateResult member, since
			// the int is cast directly.
			UpdateFinished?.Invoke(this, new UpdateFinishedEventArgs((UpdateResult)updateProcess.ExitCode));
        }

        private static bool IsDalrotiaSignedFile(string filePath)
        {
            X509Certificate signingCert;
            try
            {
                signingCert = X509Certificate.CreateFromSignedFile(filePath);
            }
            catch (Exception)
            {
                // Any failure to read a signing certificate, such as an unsigned or missing file,
                // counts as not signed.
                return false;
            }

            // The signature must match the file's content, so a file changed after signing fails.
            // An expired certificate passes here, as validity times are ignored below too.
            var trust = NativeMethods.VerifyFileSignature(filePath);
            // Zero means the signature verified; the expired-certificate result is the only other
            // value accepted.
            if (trust != 0 && trust != NativeMethods.CertificateExpired)
            {
                return false;
            }

            var certificate = new X509Certificate2(signingCert);
            var chain = new X509Chain();
            // The chain is built without revocation lookups and ignores certificate validity
            // times. The signer's name must then be the given name.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;
            if (!chain.Build(certificate))
            {
                return false;
            }

            // Last, the signer's simple name must equal the fixed string exactly, with an ordinal,
            // case-sensitive comparison.
            return certificate.GetNameInfo(X509NameType.SimpleName, false) == "Dalrotia";
        }
    }

    public class UpdateFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// The update program's exit code, cast without checking that it names a member.
        /// </summary>
        public UpdateResult UpdateResult;

        public UpdateFinishedEventArgs(UpdateResult updateResult)
        {
            UpdateResult = updateResult;
        }
    }
}
