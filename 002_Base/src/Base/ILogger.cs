/*
 * Output sink that receives each log message with its ELogType.
 */
namespace Base
{
    public interface ILogger
    {
        void Print(ELogType logType, string log);
    }
}
