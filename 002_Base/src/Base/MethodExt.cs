using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Base
{
    public static class MethodExt
    {
        private static readonly Dictionary<Delegate, Task> Running = new Dictionary<Delegate, Task>();

        public static Task<T> Run<T, P>(BAction<T, P> action, P val)
        {
            return Task.Run(() => action(val));
        }

        /// <summary>
        /// 同一方法正在执行时, 再次调用等待同一次执行而不重复执行
        /// </summary>
        public static Task OnceRun(Func<Task> func)
        {
            lock (Running)
            {
                Task task;
                if (Running.TryGetValue(func, out task))
                {
                    return task;
                }
                task = RunAndForget(func);
                if (!task.IsCompleted)
                {
                    Running[func] = task;
                }
                return task;
            }
        }

        private static async Task RunAndForget(Func<Task> func)
        {
            try
            {
                await func();
            }
            finally
            {
                lock (Running)
                {
                    Running.Remove(func);
                }
            }
        }
    }
}
