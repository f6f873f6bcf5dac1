using System;
using System.IO;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Copies the engine files into a new directory beside the engine directory, so that the engine
    /// reloads from there and the engine directory stays free for the next update. Dispose removes
    /// the directories that earlier reloads moved the engine into.
    /// </summary>
    internal class EngineReloadHelper : IDisposable
    {
        private const string MovedSuffix = ".reload-";
        private readonly string engineDirectoryPath;

        public EngineReloadHelper(string engineDirectoryPath)
        {
            this.engineDirectoryPath = Path.GetFullPath(engineDirectoryPath.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The directory the engine files were copied into by <see cref="MoveEngineFiles"/>.
        /// </summary>
        public string MovedDirectory { get; private set; }

        public void MoveEngineFiles()
        {
            MovedDirectory = engineDirectoryPath + MovedSuffix + DateTime.UtcNow.Ticks;
            Directory.CreateDirectory(MovedDirectory);
            foreach (var file in Directory.GetFiles(engineDirectoryPath))
            {
                File.Copy(file, Path.Combine(MovedDirectory, Path.GetFileName(file)), true);
            }
        }

        public void Dispose()
        {
            var parent = Path.GetDirectoryName(engineDirectoryPath);
            foreach (var directory in Directory.GetDirectories(parent, Path.GetFileName(engineDirectoryPath) + MovedSuffix + "*"))
            {
                if (directory == MovedDirectory)
                {
                    continue;
                }
                try
                {
                    Directory.Delete(directory, true);
                }
                catch (Exception)
                {
                    // Still in use: it stays for a later reload.
                }
            }
        }
    }
}
