using System.ServiceProcess;

namespace SecurityService
{
    internal static class Program
    {
        /// <summary>
        /// Runs the service under the service control manager.
        /// </summary>
        private static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new SecurityService() });
        }
    }
}
