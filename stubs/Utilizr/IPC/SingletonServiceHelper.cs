// Stand-in for Utilizr.IPC.SingletonServiceHelper of the outside library Utilizr: it keeps the one
// service object of a server. There is no pipe transport: nothing in the project is a client.
namespace Utilizr.IPC
{
    public static class SingletonServiceHelper<TService, TInterface>
        where TService : class, TInterface, new()
    {
        private static TService service;

        public static TInterface Instance
        {
            get { return service; }
        }

        public static void StartServer(string address)
        {
            service = new TService();
        }

        public static void StopServer()
        {
            service = null;
        }
    }
}
