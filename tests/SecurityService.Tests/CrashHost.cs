using System;
using System.Reflection;
using System.Threading;

namespace SecurityService.Tests
{
    /// <summary>
    /// Run as "SecurityService.Tests.exe crash": starts the service as the service control manager
    /// would, then raises an unhandled exception on another thread.
    /// </summary>
    internal static class CrashHost
    {
        private static void Main(string[] args)
        {
            var service = new SecurityService();
            typeof(SecurityService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { args });
            new Thread(() => { throw new InvalidOperationException("crash after start"); }).Start();
            Thread.Sleep(30000);
        }
    }
}
