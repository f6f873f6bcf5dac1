// Stand-in for Utilizr.Info.Platform of the outside library Utilizr.
using System;

namespace Utilizr.Info
{
    public static class Platform
    {
        public static bool Is64BitOS
        {
            get { return Environment.Is64BitOperatingSystem; }
        }
    }
}
