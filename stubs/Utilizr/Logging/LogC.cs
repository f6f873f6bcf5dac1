// Stand-in for Utilizr.Logging.LogC of the outside library Utilizr.
namespace Utilizr.Logging
{
    public static class LogC
    {
        /// <summary>
        /// The name of the program's log; kept.
        /// </summary>
        public static string FileName { get; set; }

        /// <summary>
        /// Writes out all that the log still holds.
        /// </summary>
        public static void Flush()
        {
            Log.Flush();
        }
    }
}
