using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using AppBase.CefExt;
using AppBase.ItemAnalyze;
using AppBase.PlatUserDef;
using Base;
using CefSharp;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class BrowserTests
    {
        static Loopback PageSite()
        {
            var site = new Loopback();
            site.Routes["/page"] = r =>
            {
                r.AppendHeader("Set-Cookie", "sid=abc; Path=/");
                Loopback.Write(r, "<html><head><title>Test Page</title><script src=\"/data.js\"></script></head><body></body></html>");
            };
            site.Routes["/data.js"] = r => Loopback.Write(r, "var data = 42;");
            site.Routes["/login_mobile"] = r => Loopback.Write(r, "{\"ok\":true}");
            return site;
        }

        static Task<T> Next<T>(List<TaskCompletionSource<T>> waits)
        {
            var wait = new TaskCompletionSource<T>();
            waits.Add(wait);
            return wait.Task;
        }

        [Fact]
        public Task BrowserOpenedThroughTheDisplayerRunsItsHooks() => Host.Run(async () =>
        {
            using (var site = PageSite())
            {
                var browser = new CefBrowser(site.Url + "page", true);
                var loads = new List<TaskCompletionSource<string>>();
                var loaded = Next(loads);
                string title = null, script = null, posted = null;
                var saved = new List<string>();
                var sent = new List<string>();
                bool closed = false;
                browser.OnFrameLoadEnd += (b, e) => loads.ForEach(w => w.TrySetResult(e.Url));
                browser.OnTitleChanged += (b, e) => title = e.Title;
                browser.HookResLoaded("data.js", (b, url, content) => script = content);
                browser.HookPostData("login_mobile", (b, url, content) => posted = content);
                browser.OnSaveCookie += (b, c) => saved.Add(c.Name + "=" + c.Value);
                browser.OnSendCookie += (b, c) => sent.Add(c.Name + "=" + c.Value);
                browser.OnClosed += b => closed = true;
                browser.SetUserAgent("TestAgent/1.0");
                browser.SetBlockUrls(new List<string> { "blocked" });

                browser.Open(false, true);
                Assert.Contains(browser, Host.Instance.Displayer.Browsers);
                Assert.Equal(site.Url + "page", await loaded);
                await Task.Delay(50);
                Assert.Equal("Test Page", title);
                Assert.Equal("var data = 42;", script);
                Assert.Equal(new[] { "sid=abc" }, saved);
                Assert.Equal("TestAgent/1.0", site.Requests[0].Headers["User-Agent"]);
                var cookies = await browser.GetUrlCookies(site.Url);
                Assert.Equal("abc", cookies.GetValue("sid"));

                loaded = Next(loads);
                browser.Load(site.Url + "login_mobile"); // a GET to a hooked address has no post data
                await loaded;
                Assert.Null(posted);

                loaded = Next(loads);
                browser.Load(site.Url + "blocked");
                browser.LoadUrlWithPostData(site.Url + "login_mobile", Encoding.UTF8.GetBytes("{\"mobile\":\"13800000001\"}"));
                await loaded;
                await Task.Delay(50);
                Assert.Equal("{\"mobile\":\"13800000001\"}", posted);
                Assert.Equal("POST", site.Last.Method);
                Assert.Contains("sid=abc", site.Last.Headers["Cookie"]);
                Assert.Contains("sid=abc", sent);
                Assert.DoesNotContain(site.Requests, r => r.Path == "/blocked");

                browser.Shutdown();
                Assert.True(closed);
                Assert.DoesNotContain(browser, Host.Instance.Displayer.Browsers);
            }
        });

        [Fact]
        public Task CookiesSetByCachePathGoWithTheNextBrowserThere() => Host.Run(async () =>
        {
            using (var site = PageSite())
            {
                string rcPath = AppBase.Common.UtilFolder.CefCache + "/test-path";
                var cookies = new TCookies();
                cookies.SetCookie(new TCookie { Name = "token", Value = "xyz", Domain = "127.0.0.1", Path = "/" });
                CefCookie.SetCookieContainer(rcPath, cookies);

                async Task<CefBrowser> Visit(TCookies own = null)
                {
                    var browser = own == null ? new CefBrowser(site.Url + "page", rcPath) : new CefBrowser(site.Url + "page", true);
                    if (own != null) browser.SetCookieContainer(own);
                    var loaded = new TaskCompletionSource<bool>();
                    browser.OnFrameLoadEnd += (b, e) => loaded.TrySetResult(true);
                    browser.Open();
                    await loaded.Task;
                    browser.Shutdown();
                    return browser;
                }

                var first = await Visit();
                Assert.Contains("token=xyz", site.Requests[0].Headers["Cookie"]);
                var all = await CefCookie.GetAllCookies(first.RequestContext.GetCookieManager(null));
                Assert.Equal(new[] { "token", "sid" }, all.CookieList.ConvertAll(c => c.Name));

                CefCookie.DeleteAllCookies(rcPath);
                site.Requests.Clear();
                await Visit();
                Assert.Null(site.Requests[0].Headers["Cookie"]);

                site.Requests.Clear();
                var individual = await Visit(cookies);
                Assert.Equal("token=xyz", site.Requests[0].Headers["Cookie"]);
                Assert.Equal("xyz", (await individual.GetAllCookies()).GetValue("token"));
            }
        });

        [Fact]
        public Task ChainFallsBackToTheBrowser() => Host.Run(async () =>
        {
            Sites.Merge("{\"taobao\":{\"punish_unsigned\":true}}");
            var nobody = Buyers.Current(new TaoUser("tb_nobody"));
            var steps = new List<string>();
            int browsers = Host.Instance.Displayer.Browsers.Count;
            try
            {
                var ret = await ItemAnalyzeTool.AnalyzeTaoBaoItem("600001", needDetail: true, onProgress: s => steps.Add(s));
                Assert.True(ret, ret.Message);
                Assert.Equal("北欧陶瓷马克杯大容量", ret.Result.Title);
                Assert.Equal(4, ret.Result.SkuProducts.Count);
                Assert.Equal(2, ret.Result.DetailUrls.Count);
                Assert.Contains("商品分析: 浏览器打开商品页面", steps);
                Assert.Equal(browsers, Host.Instance.Displayer.Browsers.Count);
            }
            finally
            {
                await TaoUserMgr.Instance.DeleteUser(nobody.Account);
                Sites.Reset();
            }
        });
    }
}
