/*
 * Like TaskResult, but carries a typed value: assigning RetInfo finishes the task and raises
 * OnRetInfo. Success and Fail assign a T and a string directly, relying on implicit conversions
 * into TRetInfo<T>.
 */
using System.Collections.Generic;

namespace Base.MTask
{
    public class TaskRetInfo<T> : TaskBase
    {
        public delegate void Action_R(TRetInfo<T> retInfo);
        public Action_R OnRetInfo;
        public TRetInfo<T> RetInfo { get; protected set; }
        public bool IsSuccess => RetInfo != null && RetInfo.Success;
        public T RetValue => RetInfo == null ? default(T) : RetInfo.Result;
        public string RetError => RetInfo == null ? "" : RetInfo.Message;

        protected override bool IsSelfFinished => RetInfo != null;

        protected void Success(T ret)
        {
            RetInfo = ret;
            OnRetInfo?.Invoke(RetInfo);
        }

        protected void Fail(string err)
        {
            RetInfo = err;
            OnRetInfo?.Invoke(RetInfo);
        }

    }
    /// <summary>
    /// Specialisation whose carried value is a list.
    /// </summary>
    public class TaskRetList<T> : TaskRetInfo<List<T>>
    {
    }
}
