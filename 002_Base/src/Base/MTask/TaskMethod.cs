/*
 * Adapts async delegates and whole pools to the task lifecycle. The method variants run the
 * delegate on start and set the completion flag once it completes or throws. TaskPoolPack treats a
 * wrapped pool as one task that finishes when the pool does.
 */
using System;
using System.Threading.Tasks;

namespace Base.MTask
{
    public class TaskMethod : TaskBase
    {
        public BAction<Task> Method;
        /// <summary>
        /// As async void, this returns to the driver at the first await. The task finishes on the
        /// first Breathe after the delegate completes; an exception is logged and still counts as
        /// finished.
        /// </summary>
        protected override async void DoStart()
        {
            try
            {
                await Method.Invoke();
            }
            catch (Exception ex)
            {
                GLogger.Exception(ex.ToString());
            }
            IsSelfFinishedFlag = true;
        }
    }
    public class TaskMethod<T> : TaskBase
    {
        public BAction<Task<T>> Method;
        public T Result;

        protected override async void DoStart()
        {
            try
            {
                // If Method throws, Result keeps its previous value, which is default(T) unless
                // set earlier.
                Result = await Method.Invoke();
            }
            catch (Exception ex)
            {
                GLogger.Exception(ex.ToString());
            }
            IsSelfFinishedFlag = true;
        }
    }

    public class TaskPoolPack : TaskBase
    {
        TaskPool Pool;
        public TaskPoolPack(TaskPool pool)
        {
            Pool = pool;
        }
        protected override bool IsSelfFinished => Pool.IsFinished;
        protected override void DoStart()
        {
            Pool.Startup();
        }
        protected override void DoInterrupt()
        {
            Pool.Interrupt();
        }
    }
}
