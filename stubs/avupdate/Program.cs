// Stand-in for the engine updater avupdate.exe. It runs in the engine folder, reads the config
// named by --config=, and updates the engine folder from the folder the config names (the
// stand-in for the update server): where that folder's signature file holds a newer VDF version,
// its files are copied into the engine folder (exit 0); the same version exits 1; on an error
// avupdate.log is written beside this program and the exit code is -1.
using System;
using System.IO;
using System.Linq;

namespace AvUpdate
{
    internal static class Program
    {
        private const string SignatureFile = "savapi.vdf";

        private static int Main(string[] args)
        {
            try
            {
                var config = args.Where(arg => arg.StartsWith("--config=")).Select(arg => arg.Substring("--config=".Length)).FirstOrDefault();
                if (config == null)
                {
                    throw new ArgumentException("No --config= given.");
                }
                var folder = File.ReadAllLines(config).Where(line => line.StartsWith("update-folder=")).Select(line => line.Substring("update-folder=".Length).Trim()).FirstOrDefault();
                if (folder == null)
                {
                    throw new InvalidDataException("The config " + config + " names no update-folder.");
                }
                if (VdfVersion(Path.Combine(folder, SignatureFile)) <= VdfVersion(SignatureFile))
                {
                    return 1;
                }
                foreach (var file in Directory.GetFiles(folder))
                {
                    File.Copy(file, Path.GetFileName(file), true);
                }
                return 0;
            }
            catch (Exception ex)
            {
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "avupdate.log"), ex.Message + Environment.NewLine);
                return -1;
            }
        }

        private static Version VdfVersion(string signatureFile)
        {
            return File.ReadAllLines(signatureFile).Where(line => line.StartsWith("version ")).Select(line => new Version(line.Substring("version ".Length).Trim())).First();
        }
    }
}
