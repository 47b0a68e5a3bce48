/*
 * Log kinds passed to ILogger.Print alongside each message.
 */
namespace Base
{
    public enum ELogType
    {
        Debug,
        Info,
        Warning,
        Exception,
        Error
    }
}
