using System;

namespace Dalrotia.SavapiNET
{
    public class OnAccessInstanceEventArgs : EventArgs
    {
        /// <summary>
        /// The on-access scanner of the native instance; a subscriber may set its options and
        /// handlers, or put another scanner here.
        /// </summary>
        public Scanner scanner;

        internal OnAccessInstanceEventArgs(ref IntPtr savapi_fd)
        {
            scanner = new Scanner(ref savapi_fd);
        }
    }
}
