/*
 * Adds a success-or-failure result to a task: setting Result both finishes the task and raises
 * OnResult. TaskTrackDepends builds dependent result tasks in CreateDepends, counts them down as
 * they succeed, and fails on the first dependent failure.
 */
namespace Base.MTask
{
    public class TaskResult : TaskBase
    {
        public delegate void Action_R(TResult result);
        public Action_R OnResult;
        public TResult Result { get; protected set; }
        public bool IsSuccess => Result != null && Result.Success;
        /// <summary>
        /// RetValue and RetError both read the same Message.
        /// </summary>
        public string RetValue => Result == null ? "" : Result.Message;
        public string RetError => Result == null ? "" : Result.Message;

        protected override bool IsSelfFinished => Result != null;

        protected virtual void Success(string msg = null)
        {
            Result = new TResult(true, msg);
            OnResult?.Invoke(Result);
        }

        protected virtual void Fail(string err = null)
        {
            Result = new TResult(false, err);
            OnResult?.Invoke(Result);
        }
    }

    public abstract class TaskTrackDepends : TaskResult
    {
        protected abstract void CreateDepends();
        protected override void DoStart()
        {
            CreateDepends();

            // With no dependents the task succeeds at once.
            if (TotalCount == 0)
            {
                Success(null);
            }
            else
            {
                OnDependCount();
            }
        }

        protected void AddTrackTask(TaskResult task)
        {
            TotalCount++;
            // Replaces any OnResult handler already set on the task.
            task.OnResult = OnTaskResult;
            AddDependTask(task);
        }
        void OnTaskResult(TResult result)
        {
            // The first failure interrupts the remaining dependents and fails this task with that
            // dependent's message.
            if (!result)
            {
                Interrupt();
                Fail(result.Message);
            }
            else
            {
                // TotalCount counts unfinished dependents: with three added and two succeeded, it
                // is 1.
                TotalCount--;
                OnDependCount();
                if (TotalCount == 0)
                {
                    Success();
                }
            }
        }
        protected virtual void OnDependCount()
        {

        }
        protected int TotalCount { get; private set; } = 0;
    }
}
