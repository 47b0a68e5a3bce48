using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Threading;
using AppBase;
using AppBase.Common;
using AppBase.PlatUserDef;

namespace Tests
{
    /// <summary>
    /// The program's next start, in a fresh AppDomain (fresh statics, the same local database): a single-thread loop
    /// does the host's part (BaseMgr.Init/Start/Enter, then Breathe) until each platform asked for has a logged-in current user.
    /// </summary>
    public class NextRun : MarshalByRefObject
    {
        class Pump : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
            public override void Post(SendOrPostCallback d, object state) => Work.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
        }

        /// <summary>The logged-in current user of each platform after the next start (null where there is none by the time limit).</summary>
        public static string[] CurrentUsersAfterStart(EPlat[] plats, int timeoutMs)
        {
            var domain = AppDomain.CreateDomain("next-run", null, AppDomain.CurrentDomain.SetupInformation);
            var run = (NextRun)domain.CreateInstanceAndUnwrap(typeof(NextRun).Assembly.FullName, typeof(NextRun).FullName);
            return run.Start(plats, timeoutMs);
        }

        public string[] Start(EPlat[] plats, int timeoutMs)
        {
            var current = new string[plats.Length];
            var thread = new Thread(() =>
            {
                var pump = new Pump();
                SynchronizationContext.SetSynchronizationContext(pump);
                // Mono's first TLS work in a fresh AppDomain can outlast LightHttp's 4.4 s timeout, and its native (btls)
                // certificate check now and then refuses every site there: one request first, and chains checked in
                // managed code (Mono does so when given a callback; this one keeps the default rule)
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => errors == SslPolicyErrors.None;
                try { WebRequest.Create("https://mobile.yangkeduo.com/").GetResponse().Close(); } catch (WebException) { }
                BaseMgr.Instance.Init();
                BaseMgr.Instance.Start();
                BaseMgr.Instance.Enter();
                var clock = Stopwatch.StartNew();
                var idle = Stopwatch.StartNew();
                // until every platform has its user and the start's own work (reading the database) is done
                while (clock.ElapsedMilliseconds < timeoutMs && (!Array.TrueForAll(current, a => a != null) || idle.ElapsedMilliseconds < 500))
                {
                    Action work;
                    while (pump.Work.TryTake(out work))
                    {
                        work();
                        idle.Restart();
                    }
                    BaseMgr.Instance.Breathe(Host.Interval);
                    for (int i = 0; i < plats.Length; i++)
                    {
                        var user = PlatUserExt.GetMgr(plats[i]).CurrentUser;
                        current[i] = user != null && user.IsLogin ? user.Account : null;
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
