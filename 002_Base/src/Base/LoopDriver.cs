using System.Collections.Generic;

namespace Base
{
    /// <summary>
    /// 驱动所有已启动的循环体(TaskPool), 由宿主的UI定时器经BaseMgr.Breathe调用
    /// </summary>
    public class LoopDriver : Singleton<LoopDriver>
    {
        private List<ILooper> Loopers = new List<ILooper>();

        public void HelpDrive(ILooper looper)
        {
            lock (Loopers)
            {
                if (!Loopers.Contains(looper))
                {
                    Loopers.Add(looper);
                }
            }
        }

        public void Breathe(int interval)
        {
            List<ILooper> loopers;
            lock (Loopers)
            {
                loopers = new List<ILooper>(Loopers);
            }
            foreach (var looper in loopers)
            {
                looper.Breathe(interval);
                if (looper.IsFinished)
                {
                    lock (Loopers)
                    {
                        Loopers.Remove(looper);
                    }
                }
            }
        }
    }
}
