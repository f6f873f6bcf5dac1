using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.SavapiNET
{
    /// <summary>
    /// Walks a directory and all its subdirectories. An error reading a directory goes to the
    /// error handler and the walk goes on.
    /// </summary>
    internal class FileSystemEnumerator
    {
        private volatile bool abortEnumerating;

        public void Enumerate(string directory, Action<string> onFile, Action<Exception> onError)
        {
            abortEnumerating = false;
            var directories = new Stack<string>();
            directories.Push(directory);
            while (directories.Count > 0)
            {
                var current = directories.Pop();
                string[] files;
                string[] subdirectories;
                try
                {
                    files = Directory.GetFiles(current);
                    subdirectories = Directory.GetDirectories(current);
                }
                catch (Exception ex)
                {
                    onError(ex);
                    continue;
                }

                foreach (var file in files)
                {
                    // Checked before each file, so an abort stops the walk before its next file.
                    if (abortEnumerating)
                    {
                        return;
                    }
                    onFile(file);
                }
                for (var i = subdirectories.Length - 1; i >= 0; i--)
                {
                    directories.Push(subdirectories[i]);
                }
            }
        }

        public void AbortEnumerating()
        {
            abortEnumerating = true;
        }
    }
}
