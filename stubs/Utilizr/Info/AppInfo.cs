// Stand-in for Utilizr.Info.AppInfo of the outside library Utilizr.
using System;
using System.IO;

namespace Utilizr.Info
{
    public static class AppInfo
    {
        /// <summary>
        /// The logs folder beside the program, made when missing.
        /// </summary>
        public static string LogDirectory
        {
            get { return Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs")).FullName; }
        }
    }
}
