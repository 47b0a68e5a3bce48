/*
 * Base for cooperative tasks that a pool drives by calling Start once and then Breathe repeatedly
 * with the elapsed interval. A task first counts down Delay, then starts. On each later Breathe it
 * drives its own pool of dependent tasks and DoBreathe until IsFinished holds. Subclasses signal
 * completion through IsSelfFinishedFlag or by overriding IsSelfFinished. OnEnded fires on both
 * finish and interrupt, and WaitEnd and AwaitDrive wait on it.
 */
using System;
using System.Threading;

using System.Threading.Tasks;

namespace Base.MTask
{
    public abstract class TaskBase
    {
        public object Tag;
        public delegate void Action_T(TaskBase task);
        public Action_N OnCountDown;
        public Action_S OnProgress;
        public Action_T OnReady;
        public Action_T OnStart;
        public Action_T OnFinished;
        public Action_T OnInterrupt;
        public Action_T OnEnded;

        public int Delay = 0;
        internal bool IsStarted { get; private set; } = false;

        protected virtual bool IsSelfFinished => false;
        protected bool IsSelfFinishedFlag = false;
        public virtual bool IsFinishedTemp => false;
        public bool IsKilled { get; private set; } = false;
        public virtual bool IsUnruly => false;
        /// <summary>
        /// A task is finished only once it has started, every dependent task is done, and its own
        /// completion signal is set.
        /// </summary>
        public bool IsFinished => IsStarted
            && DependTaskPool.IsFinished
            && (IsSelfFinishedFlag || IsSelfFinished);
        public bool IsEnded => IsFinished || IsKilled;

        protected TaskPool DependTaskPool { get; private set; } = new TaskPool(1, true);
        internal void Start()
        {
            if (IsKilled) return;
            DoReady();
            OnReady?.Invoke(this);
            // With no delay the task starts inside Start; otherwise Breathe counts the delay down.
            if (Delay <= 0)
            {
                IsStarted = true;
                DoStart();
                OnStart?.Invoke(this);
            }
        }
        internal void Breathe(int interval)
        {
            if (IsKilled) return;
            if (!IsStarted)
            {
                // For example, Delay 1000 with interval 300 becomes 700, 400, 100 and then -200,
                // so the task starts on the fourth call with OnCountDown(0).
                Delay -= interval;
                if (Delay <= 0)
                {
                    OnCountDown?.Invoke(0);
                    IsStarted = true;
                    DoStart();
                    OnStart?.Invoke(this);
                }
                else
                {
                    OnCountDown?.Invoke(Delay);
                }
            }
            else
            {
                if (!IsFinished)
                {
                    DependTaskPool.Breathe(interval);
                    DoBreathe(interval);
                }
                // Checked again after breathing so a task that completes during this call finishes
                // now rather than on the next call. This block runs on every Breathe that finds
                // the task finished.
                if (IsFinished)
                {
                    DoFinish();
                    OnFinished?.Invoke(this);
                    OnEnded?.Invoke(this);
                }
            }
        }
        public async Task Interrupt()
        {
            if (IsEnded) return;
            // Dependents are interrupted before this task.
            await DependTaskPool.Interrupt();
            // A started unruly task is not killed; Interrupt waits for it to end on its own.
            if (IsStarted && IsUnruly)
            {
                await WaitEnd();
            }
            else
            {
                IsKilled = true;
                // DoInterrupt runs only for started tasks, but the interrupt and end callbacks
                // fire either way.
                if (IsStarted)
                {
                    DoInterrupt();
                }
                OnInterrupt?.Invoke(this);
                OnEnded?.Invoke(this);
            }
        }

        protected virtual void DoReady()
        {

        }
        protected virtual void DoStart()
        {

        }
        protected virtual void DoInterrupt()
        {

        }
        protected virtual void DoBreathe(int interval)
        {

        }
        protected virtual void DoFinish()
        {

        }

        public void DirectDrive(TaskPool pool = null)
        {
            // A null pool means SharedTaskPool.Instance.
            if (pool == null)
            {
                SharedTaskPool.Instance.AddTask(this);
            }
            else
            {
                pool.AddTask(this);
            }
        }
        public async Task AwaitDrive(TaskPool pool = null)
        {
            if (pool == null)
            {
                SharedTaskPool.Instance.AddTask(this);
            }
            else
            {
                pool.AddTask(this);
            }
            await WaitEnd();
        }

        public async Task WaitEnd()
        {
            if (IsEnded) return;
            // The semaphore is taken at once, so WaitAsync blocks until the OnEnded handler
            // releases it. The try/catch absorbs the exception thrown by a second release beyond
            // the maximum of 1.
            SemaphoreSlim sema = new SemaphoreSlim(1, 1);
            sema.Wait(); // 表示PreV + 1
            OnEnded += t => { try { sema.Release(); } catch { } }; // 表示V
            await sema.WaitAsync();
        }
        protected int DependTaskCount => DependTaskPool.RemainCount;
        protected void SetDependParalCount(int count)
        {
            DependTaskPool.ParalCount = count;
        }
        protected void AddDependTask(TaskBase task, bool bInsert = false)
        {
            DependTaskPool.AddTask(task, bInsert);
        }
    }
}
