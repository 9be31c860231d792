/*
 * Logging contract with plain and format-string methods per level. Error level has only
 * ErrorFormat, which takes a format string and its arguments.
 */
namespace PrileTia.Nornelia.Log
{
    public interface ILogger
    {
        void Debug(object message);
        void Info(object message);
        void Warn(object message);
        void WarnFormat(string format, params object[] args);
        void InfoFormat(string format, params object[] args);
        void DebugFormat(string format, params object[] args);
        void ErrorFormat(string format, params object[] args);
    }
}
