using System;

namespace Dalrotia.SavapiNET
{
    internal static class EventHandlerExtensions
    {
        /// <summary>
        /// Raises the event only when it has handlers.
        /// </summary>
        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, args);
            }
        }
    }
}
