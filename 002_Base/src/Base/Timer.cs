/*
 * Runs delayed callbacks from a Breathe loop that the caller drives. DelayDo records each job's
 * start from the wall clock and returns an ID usable with Cancel. Breathe reports the remaining
 * time of each job and runs each job once its delay has elapsed.
 */
using System;
using System.Collections.Generic;

namespace Base
{
    public class Timer
    {
        public Timer()
        {
        }

        List<DelayJob> DelayJobs = new List<DelayJob>();
        public ulong DelayDo(Action action, int delay = 0, Action<int> onRemain = null)
        {
            DelayJob n_job = new DelayJob()
            {
                ID = IDCreator.NextID,
                Action = action,
                StartStamp = TimeTool.CurrentTimeStamp_MS,
                Delay = delay,
                OnRemain = onRemain,
            };
            DelayJobs.Add(n_job);
            return n_job.ID;
        }
        public ulong RandDelayDo(Action action, int minDelay, int maxDelay)
        {
            int delay = GlobalRandom.Next(minDelay, maxDelay);
            return DelayDo(action, delay);
        }
        public void Cancel(ulong id)
        {
            // Removes the first job with a matching ID; an unknown or already-run ID does nothing.
            for (int i = 0; i < DelayJobs.Count; i++)
            {
                if (DelayJobs[i].ID == id)
                {
                    DelayJobs.RemoveAt(i);
                    break;
                }
            }
        }
        public void Clear()
        {
            DelayJobs.Clear();
        }
        public void Breathe(int interval)
        {
            // Iterating backwards lets finished jobs be removed in place. Jobs added by an action
            // are appended past the current index, so they wait for the next Breathe.
            for (int i = DelayJobs.Count - 1; i >= 0; i--)
            {
                var job = DelayJobs[i];
                var n_curr_ms = TimeTool.CurrentTimeStamp_MS;
                // Elapsed time is measured from the clock against each job's StartStamp.
                int pass_ms = (int)(n_curr_ms - job.StartStamp);
                // For example, a job with delay 500 started at 1000 reports 200 at a Breathe at
                // 1300. A Breathe at 1550 reports -50 and runs the job, so the last reported value
                // can be zero or negative.
                job.OnRemain?.Invoke(job.Delay - pass_ms);
                if (pass_ms >= job.Delay)
                {
                    // The job is removed before its action runs, so it is gone even if the action
                    // throws.
                    DelayJobs.RemoveAt(i);
                    job.Action.Invoke();
                }
            }
        }
        private class DelayJob
        {
            public ulong ID;
            public Action Action;
            public long StartStamp;
            public int Delay;
            public Action<int> OnRemain;
        }
    }
    public class GlobalTimer : Singleton<Timer>
    {
    }
}
