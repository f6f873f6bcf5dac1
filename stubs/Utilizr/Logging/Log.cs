// Stand-in for Utilizr.Logging.Log of the outside library Utilizr: writes each entry to standard error.
using System;

namespace Utilizr.Logging
{
    public static class Log
    {
        public static void Exception(string category, Exception exception)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} : {1,10} : ERROR : {2}", DateTime.Now, category, exception);
        }
    }
}
