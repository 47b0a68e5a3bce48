/*
 * Runs TaskBase jobs from a waiting queue, with at most ParalCount running at once, and advances
 * them only through Breathe ticks. Tasks enter through AddTask or AddPool, and Startup registers
 * the pool with LoopDriver. Each Breathe advances the running tasks, drops the ended ones and
 * starts at most one waiting task. Pause, Interrupt and the On* callbacks report state changes,
 * and WaitEnd turns OnEnded into something a caller can await.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Base.MTask
{
    public class TaskPool : ILooper
    {
        //用于创建者设置任意识别标记对象
        public object Tag;

        public delegate void Action_1(TaskPool pool);
        public delegate void Action_2(TaskPool pool, int n);
        public Action_S OnProgress;
        public Action_1 OnPaused;
        public Action_1 OnResume;
        public Action_1 OnFinished;
        public Action_1 OnInterrupted;
        public Action_1 OnEnded;
        public Action_2 OnRemained;
        public Action_2 OnPassedTime;

        private LinkedList<TaskBase> WaitingTasks = new LinkedList<TaskBase>();
        private List<TaskBase> RunningTasks = new List<TaskBase>();
        /// <summary>
        /// Counts both queued and running tasks; IsFinished is true exactly when this is zero.
        /// </summary>
        public int RemainCount { get => WaitingTasks.Count + RunningTasks.Count; }
        public bool IsFinished { get => RunningTasks.Count + WaitingTasks.Count <= 0; }

        private bool AutoStart = false;
        public bool IsPaused { get; private set; } = false;
        public int ParalCount = 1;
        public int PassedTime { get; private set; } = 0;
        public TaskPool(bool autoStart = false) : this(1, autoStart) { }
        public TaskPool(int parallelCount, bool autoStart = false)
        {
            ParalCount = parallelCount;
            AutoStart = autoStart;
        }

        public void AddTask<T>(bool bInsert = false) where T : TaskBase, new()
        {
            AddTask(new T(), bInsert);
        }

        /// <summary>
        /// When the pool is empty, the task's Delay is zeroed, and with AutoStart set, Startup runs
        /// before the task is queued, so PassedTime restarts at 0. bInsert puts the task at the
        /// head of the queue instead of the tail.
        /// </summary>
        public void AddTask(TaskBase task, bool bInsert = false)
        {
            if(IsFinished)
            {
                task.Delay = 0;//在任务为空时，添加的任务直接执行
            }

            if(AutoStart && IsFinished)
            {
                Startup();
            }

            if (bInsert)
                WaitingTasks.AddFirst(task);
            else
                WaitingTasks.AddLast(task);
            // Combines the pool's current OnProgress handlers into the task; handlers attached to
            // the pool afterwards are not forwarded to this task.
            task.OnProgress += OnProgress;
        }
        public void AddPool(TaskPool pool)
        {
            pool.OnProgress += OnProgress;
            // The nested pool occupies a single task slot through TaskPoolPack, and its progress
            // is forwarded to this pool's handlers.
            AddTask(new TaskPoolPack(pool));
        }

        public void Startup()
        {
            PassedTime= 0;
            AutoStart = true;
            // Registers this pool with the LoopDriver singleton through HelpDrive; AutoStart is
            // now set, so later adds to an empty pool call Startup again.
            Singleton<LoopDriver>.Instance.HelpDrive(this);
        }

        public async Task Interrupt()
        {
            if (IsFinished) return;

            WaitingTasks.Clear();

            List<Task> rets = new List<Task>();
            for(int i=0;i< RunningTasks.Count;i++)
            {
                var task = RunningTasks[i];
                // Started tasks are interrupted and awaited together; tasks not yet started are
                // simply dropped, and i-- keeps the index on the element that shifted into the
                // freed slot.
                if (task.IsStarted)
                {
                    rets.Add(task.Interrupt());
                }
                else
                {
                    RunningTasks.RemoveAt(i--);
                }
            }
            await Task.WhenAll(rets);
            RunningTasks.Clear();

            // Interruption raises OnInterrupted and OnEnded but never OnFinished.
            OnInterrupted?.Invoke(this);
            OnEnded?.Invoke(this);
        }

        public void Pause()
        {
            IsPaused = true;
            OnPaused?.Invoke(this);
        }

        public void Resume()
        {
            IsPaused = false;
            OnResume?.Invoke(this);
        }

        /// <summary>
        /// Returning early while paused or empty stops PassedTime from advancing, and it means
        /// OnFinished fires only on the tick that empties the pool.
        /// </summary>
        public void Breathe(int interval)
        {
            if (IsPaused || IsFinished) return;

            PassedTime += interval;
            OnPassedTime?.Invoke(this, PassedTime);

            //此处先处理正在执行的任务可释放正在执行的资源后再去执行新的任务
            for (int i=0;i< RunningTasks.Count;i++)
            {
                var task = RunningTasks[i];
                task.Breathe(interval);
                if (task.IsEnded)
                {
                    RunningTasks.RemoveAt(i--);
                }
            }
            // At most one waiting task starts per tick: with ParalCount 3 and five queued tasks,
            // three ticks pass before three tasks run.
            if(RunningTasks.Count < ParalCount && WaitingTasks.Count > 0)
            {
                var task = WaitingTasks.First.Value;
                WaitingTasks.RemoveFirst();

                task.Start();
                RunningTasks.Add(task);
            }

            OnRemained?.Invoke(this, RemainCount);
            if (IsFinished)
            {
                OnFinished?.Invoke(this);
                OnEnded?.Invoke(this);
            }
        }

        public async Task AwaitDrive()
        {
            Startup();
            await WaitEnd();
        }
        public async Task WaitEnd()
        {
            if (IsFinished) return;

            // The semaphore starts at one and is taken immediately, so WaitAsync blocks until
            // OnEnded calls Release. The catch absorbs the exception from a second Release once
            // the count is already at its maximum of one.
            var sema = new SemaphoreSlim(1, 1);
            sema.Wait();
            Action_1 release = (t) => { try { sema.Release(); } catch { } };
            OnEnded += release;
            await sema.WaitAsync();
            OnEnded -= release;
        }
    }
}
