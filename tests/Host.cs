using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AppBase;
using AppBase.CefExt;
using AppBase.PlatUserDef;
using Base;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The host's part, as the Windows Forms program does it: one UI thread with a message loop, a UI timer
    /// calling BaseMgr.Breathe, CefBrowser.Invoker, and a Displayer. Test bodies run on that thread.
    /// </summary>
    public sealed class Host
    {
        public const int Interval = 10;
        private static readonly Lazy<Host> instance = new Lazy<Host>(() => new Host());
        public static Host Instance => instance.Value;

        public Form Form { get; private set; }
        public TestDisplayer Displayer { get; private set; }

        private Host()
        {
            var ready = new ManualResetEventSlim();
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    Form = new Form { ShowInTaskbar = false };
                    Form.Handle.ToString();
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    CefBrowser.Invoker = Form;
                    AppBase.Displayer.Instance = Displayer = new TestDisplayer();
                    System.IO.File.Delete(AppBase.Common.UtilFolder.LocalDB + "/platuser.db");
                    BaseMgr.Instance.Init();
                    BaseMgr.Instance.Start();
                    BaseMgr.Instance.Enter();
                    var timer = new System.Windows.Forms.Timer { Interval = Interval };
                    timer.Tick += (s, e) => BaseMgr.Instance.Breathe(Interval);
                    timer.Start();
                }
                catch (Exception e)
                {
                    error = e;
                }
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            if (error != null) throw error;
        }

        /// <summary>Runs a test body on the UI thread and waits for it.</summary>
        public static async Task Run(Func<Task> body, int timeoutMs = 60000)
        {
            var done = new TaskCompletionSource<bool>();
            Instance.Form.BeginInvoke(new Action(async () =>
            {
                try
                {
                    await body();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }));
            if (await Task.WhenAny(done.Task, Task.Delay(timeoutMs)) != done.Task)
                throw new TimeoutException("test body did not end in " + timeoutMs + " ms");
            await done.Task;
        }

        /// <summary>Waits (on the UI thread) until a condition holds.</summary>
        public static async Task Until(Func<bool> condition, int timeoutMs = 20000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("condition not met in " + timeoutMs + " ms");
                await Task.Delay(20);
            }
        }

        /// <summary>The next browser the library opens through the Displayer, once it has loaded its first page.</summary>
        public static async Task<CefBrowser> NextBrowser(Action open)
        {
            int before = Instance.Displayer.Browsers.Count;
            open();
            await Until(() => Instance.Displayer.Browsers.Count > before);
            var browser = Instance.Displayer.Browsers[Instance.Displayer.Browsers.Count - 1];
            await Until(() => Instance.Displayer.Loaded[browser].Count > 0);
            return browser;
        }
    }

    /// <summary>Shows browsers in a form and keeps the messages.</summary>
    public class TestDisplayer : Displayer
    {
        public readonly List<string> Messages = new List<string>();
        public readonly List<CefBrowser> Browsers = new List<CefBrowser>();
        public readonly Dictionary<CefBrowser, List<string>> Loaded = new Dictionary<CefBrowser, List<string>>();

        public override void ShowBrowser(CefBrowser browser, bool large, bool statusBar)
        {
            Loaded[browser] = new List<string>();
            browser.OnFrameLoadEnd += (b, e) => Loaded[b].Add(e.Url);
            var form = new Form { Width = large ? 1200 : 480, Height = 800, ShowInTaskbar = false };
            browser.Dock = DockStyle.Fill;
            form.Controls.Add(browser);
            Browsers.Add(browser);
            form.Show();
        }

        public override void CloseBrowser(CefBrowser browser)
        {
            Browsers.Remove(browser);
            var form = browser.FindForm();
            browser.Dispose();
            form?.Close();
        }

        public override void MessageHint(string hint) => Messages.Add(hint);
        public override void MessageOk(string tips) => Messages.Add(tips);
        public override void MessageWarn(string tips) => Messages.Add(tips);
        public override void MessageError(string tips) => Messages.Add(tips);
        public override void MessageBoxOk(string title, string message) => Messages.Add(title + ": " + message);
    }

    /// <summary>Buyer accounts as a finished login leaves them.</summary>
    public static class Buyers
    {
        /// <summary>Gives the user cookies of one domain: name, value, name, value...</summary>
        public static T WithCookies<T>(T user, string domain, params string[] cookies) where T : PlatUser
        {
            var jar = new TCookies();
            for (int i = 0; i < cookies.Length; i += 2)
                jar.SetCookie(new TCookie { Name = cookies[i], Value = cookies[i + 1], Domain = domain, Path = "/" });
            user.ResetCookies(jar);
            return user;
        }

        /// <summary>Makes the user logged in and current in its platform's manager.</summary>
        public static T Current<T>(T user) where T : PlatUser
        {
            user.SetIsLogin(true);
            var mgr = PlatUserExt.GetMgr(user.Plat);
            mgr.AddUser(user);
            mgr.SwitchUser(user.Account);
            return user;
        }
    }

    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection
    {
    }
}
