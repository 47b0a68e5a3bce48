using System;

namespace Base
{
    public static class GLogger
    {
        private class ConsoleLogger : ILogger
        {
            public void Print(ELogType logType, string log)
            {
                Console.WriteLine("[{0}] {1} {2}", logType, DateTime.Now.ToString_MS(), log);
            }
        }

        public static ILogger Logger = new ConsoleLogger();

        private static void Print(ELogType logType, string format, object[] args)
        {
            Logger?.Print(logType, args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public static void Exception(string log)
        {
            Print(ELogType.Exception, log, null);
        }

        public static void Info(string format, params object[] args)
        {
            Print(ELogType.Info, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Print(ELogType.Error, format, args);
        }

        public static void Debug(string log)
        {
            Print(ELogType.Debug, log, null);
        }
    }
}
