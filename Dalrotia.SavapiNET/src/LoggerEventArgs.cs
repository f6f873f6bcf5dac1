using System;

namespace Dalrotia.SavapiNET
{
    public class LoggerEventArgs : EventArgs
    {
        public LoggingLevel LoggingLevel;
        public string Message;

        public LoggerEventArgs(LoggingLevel loggingLevel, string message)
        {
            LoggingLevel = loggingLevel;
            Message = message;
        }
    }
}
