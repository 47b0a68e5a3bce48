/*
 * Runs tasks until one reports a result that tests true, keeps that result in RetInfo and
 * interrupts the rest. If every task finishes without one, RetInfo receives a failure message.
 */
namespace Base.MTask
{
    public class TaskPoolSelector<T> : TaskPool
    {
        public TRetInfo<T> RetInfo { get; private set; }
        public TaskPoolSelector() : base(false)
        {
            this.OnFinished += OnNaturalFinish;
        }

        public void AddTaskRet(TaskRetInfo<T> task)
        {
            task.OnRetInfo += OnRetInfo;
            AddTask(task);
        }
        private void OnRetInfo(TRetInfo<T> retInfo)
        {
            if (!retInfo) return;
            RetInfo = retInfo;
            // The interruption is not awaited, so this may return while started tasks are still
            // being interrupted.
            Interrupt();
        }
        private void OnNaturalFinish(TaskPool pool)
        {
            if (!RetInfo) RetInfo = "全部失败";
        }
    }
}
