using System;

namespace PrileTia.Nornelia.Log
{
    /// <summary>
    /// Hands out the logger the engine writes to: it writes errors to standard error and drops the rest.
    /// </summary>
    public static class LoggerManager
    {
        private static readonly ILogger _current = new ErrorLogger();

        public static ILogger GetCurrentLogger()
        {
            return _current;
        }

        private class ErrorLogger : ILogger
        {
            public void Debug(object message) { }
            public void Info(object message) { }
            public void Warn(object message) { }
            public void WarnFormat(string format, params object[] args) { }
            public void InfoFormat(string format, params object[] args) { }
            public void DebugFormat(string format, params object[] args) { }

            public void ErrorFormat(string format, params object[] args)
            {
                Console.Error.WriteLine(format, args);
            }
        }
    }
}
