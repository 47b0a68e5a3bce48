using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using AppBase;
using AppBase.Common;
using AppBase.PlatUserDef;

namespace Tests
{
    /// <summary>
    /// The program's next start, in a fresh AppDomain (fresh statics, the same local database): a single-thread loop
    /// does the host's part (BaseMgr.Init/Start/Enter, then Breathe) until the platform has a logged-in current user.
    /// </summary>
    public class NextRun : MarshalByRefObject
    {
        class Pump : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) => Work.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }

        public static string CurrentUserAfterStart(EPlat plat, int timeoutMs)
        {
            var domain = AppDomain.CreateDomain("next-run", null, AppDomain.CurrentDomain.SetupInformation);
            var run = (NextRun)domain.CreateInstanceAndUnwrap(typeof(NextRun).Assembly.FullName, typeof(NextRun).FullName);
            return run.Start(plat, timeoutMs);
        }

        public string Start(EPlat plat, int timeoutMs)
        {
            string current = null;
            var thread = new Thread(() =>
            {
                var pump = new Pump();
                SynchronizationContext.SetSynchronizationContext(pump);
                BaseMgr.Instance.Init();
                BaseMgr.Instance.Start();
                BaseMgr.Instance.Enter();
                var clock = Stopwatch.StartNew();
                while (clock.ElapsedMilliseconds < timeoutMs)
                {
                    Action work;
                    while (pump.Work.TryTake(out work)) work();
                    BaseMgr.Instance.Breathe(Host.Interval);
                    var user = PlatUserExt.GetMgr(plat).CurrentUser;
                    if (user != null && user.IsLogin)
                    {
                        current = user.Account;
                        return;
                    }
                    Thread.Sleep(Host.Interval);
                }
            });
            thread.Start();
            thread.Join();
            return current;
        }
    }
}
