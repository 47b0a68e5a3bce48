using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AppBase.CefExt;
using AppBase.Common;
using AppBase.DataBase;
using AppBase.PlatUserDef;
using Base;
using CefSharp;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class AccountTests
    {
        static TestDisplayer Displayer => Host.Instance.Displayer;

        /// <summary>Waits for the manager's own handlers to finish the login, then checks the user is saved, logged in and current.</summary>
        static async Task<PlatUser> LoggedIn(PlatUserMgr mgr, string account, CefBrowser browser)
        {
            await Host.Until(() => mgr.GetUser(account)?.IsLogin == true && mgr.CurrentUser?.Account == account);
            var user = mgr.GetUser(account);
            await Host.Until(() => !Displayer.Browsers.Contains(browser));
            Assert.True((await DbWorker.PlatUserDB.QueryCookies(user)).HasCookie);
            user.SetIsLogin(false);
            await user.CheckLogin();
            Assert.True(user.IsLogin);
            Assert.Contains("切换到小号 " + account, Displayer.Messages);
            return user;
        }

        [Fact]
        public Task TaobaoBrowserLogin() => Host.Run(async () =>
        {
            var mgr = TaoUserMgr.Instance;
            var browser = await Host.NextBrowser(() => mgr.StartLogin());
            try
            {
                browser.Load("https://login.taobao.com/member/login.jhtml?loginId=tb_buyer_01&password=tb-pass-1");
                var user = await LoggedIn(mgr, "tb_buyer_01", browser);
                Assert.Contains("https://i.taobao.com/my_taobao.htm", Displayer.Loaded[browser]);
                Assert.True(await ((TaoUser)user).CallH5Api(AppBase.ItemAnalyze.AnalyzeTask_TaoBao_Api.DetailApi, "{\"itemNumId\":\"600001\"}"));
                Sites.Merge("{\"down\":{\"i.taobao.com\":true}}");
                await user.CheckLogin();
                Assert.False(user.IsLogin);
            }
            finally
            {
                await mgr.DeleteUser("tb_buyer_01");
                Sites.Reset();
            }
        });

        [Fact]
        public Task PinDDBrowserLogin() => Host.Run(async () =>
        {
            var mgr = PinUserMgr.Instance;
            var browser = await Host.NextBrowser(() => mgr.StartLogin());
            try
            {
                browser.LoadUrlWithPostData("https://mobile.yangkeduo.com/proxy/api/login_mobile",
                    Encoding.UTF8.GetBytes("{\"mobile\":\"13800000001\",\"password\":\"pdd-pass-1\"}"), "application/json");
                await Host.Until(() => Displayer.Loaded[browser].Count == 2);
                browser.Load("https://mobile.yangkeduo.com/personal.html");
                await LoggedIn(mgr, "13800000001", browser);
            }
            finally
            {
                await mgr.DeleteUser("13800000001");
                Sites.Reset();
            }
        });

        [Fact]
        public Task AlibabaBrowserLogin() => Host.Run(async () =>
        {
            var mgr = I688UserMgr.Instance;
            var browser = await Host.NextBrowser(() => mgr.StartLogin());
            try
            {
                browser.Load("https://login.1688.com/member/signin.htm?loginId=ali_buyer_01&password=ali-pass-1");
                await LoggedIn(mgr, "ali_buyer_01", browser);
                Assert.Contains("https://trade2.m.1688.com/page/buyerOrderList.html?status=waitbuyerpay", Displayer.Loaded[browser]);
            }
            finally
            {
                await mgr.DeleteUser("ali_buyer_01");
                Sites.Reset();
            }
        });

        [Fact]
        public Task WrongPasswordLogsNobodyIn() => Host.Run(async () =>
        {
            var mgr = TaoUserMgr.Instance;
            var browser = await Host.NextBrowser(() => mgr.StartLogin());
            browser.Load("https://login.taobao.com/member/login.jhtml?loginId=tb_buyer_01&password=wrong");
            await Host.Until(() => Displayer.Loaded[browser].Count == 2);
            await Task.Delay(200);
            Assert.Null(mgr.GetUser("tb_buyer_01"));
            Assert.Empty(Sites.World()["taobao"]["accounts"]["tb_buyer_01"]["sessions"]);
            browser.Shutdown();
        });

        [Fact]
        public Task ManagerKeepsChecksSwitchesAndDeletesUsers() => Host.Run(async () =>
        {
            Sites.Merge("{\"pindd\":{\"accounts\":{\"13800000001\":{\"sessions\":[\"pdd-token-9\"]}}}}");
            var mgr = PinUserMgr.Instance;
            var good = new PinUser("13800000001");
            var lost = new PinUser("13900000002");
            var seen = new System.Collections.Generic.List<string>();
            System.Action<PlatUser> onLogin = u => seen.Add(u.Account + " login " + u.IsLogin), onDelete = u => seen.Add(u.Account + " deleted");
            PlatUserExt.OnLoginState += onLogin;
            PlatUserExt.OnDeleteUser += onDelete;
            try
            {
                Buyers.WithCookies(good, ".yangkeduo.com", "PDDAccessToken", "pdd-token-9");
                Assert.True(await DbWorker.PlatUserDB.SaveCookie(good));
                good.ResetCookies(new TCookies());
                await good.CheckOnline();
                Assert.True(good.IsLogin);
                Assert.Equal("pdd-token-9", good.Cookies.GetValue("PDDAccessToken"));
                await lost.CheckOnline();
                Assert.False(lost.IsLogin);
                Assert.Equal(new[] { "13800000001 login True", "13900000002 login False" }, seen);

                Assert.True(mgr.AddUser(good));
                Assert.False(mgr.AddUser(new PinUser("13800000001")));
                Assert.True(mgr.AddUser(lost));
                Assert.Same(lost, mgr.GetUser("13900000002"));
                Assert.Equal(new[] { good }, mgr.GetLoginUsers());

                mgr.SwitchUser(good.Account);
                Assert.Same(good, mgr.CurrentUser);
                Assert.Equal("切换到小号 13800000001", Displayer.Messages.Last());
                var rcCookies = await CefCookie.GetAllCookies(CefCookie.GetRequestContext(PlatUserExt.GetRcPath(EPlat.PinDD)).GetCookieManager(null));
                Assert.Equal("pdd-token-9", rcCookies.GetValue("PDDAccessToken"));

                var personal = await Host.NextBrowser(() => mgr.SwitchUser(good.Account));
                Assert.Equal(new[] { "https://mobile.yangkeduo.com/personal.html" }, Displayer.Loaded[personal]);
                personal.Shutdown();
                var link = await Host.NextBrowser(() => mgr.OpenLink("https://mobile.yangkeduo.com/goods.html?goods_id=100001"));
                Assert.Equal(new[] { "https://mobile.yangkeduo.com/goods.html?goods_id=100001" }, Displayer.Loaded[link]);
                link.Shutdown();

                var login = await Host.NextBrowser(() => mgr.SwitchUser(lost.Account));
                Assert.Same(lost, mgr.CurrentUser);
                Assert.StartsWith("https://mobile.yangkeduo.com/login.html", Displayer.Loaded[login][0]);
                login.Shutdown();

                Assert.True(await mgr.DeleteUser(good.Account));
                Assert.Null(mgr.GetUser(good.Account));
                Assert.False((await DbWorker.PlatUserDB.QueryCookies(good)).HasCookie);
                Assert.Equal("13800000001 deleted", seen.Last());
                await mgr.DeleteUser(lost.Account); // current, never saved
                Assert.Null(mgr.CurrentUser);
            }
            finally
            {
                PlatUserExt.OnLoginState -= onLogin;
                PlatUserExt.OnDeleteUser -= onDelete;
                await mgr.DeleteUser(good.Account);
                await mgr.DeleteUser(lost.Account);
                Sites.Reset();
            }
        });

        [Fact]
        public Task SavedUsersAreCheckedAndCurrentInTheNextStart() => Host.Run(async () =>
        {
            Sites.Merge("{\"pindd\":{\"accounts\":{\"13800000001\":{\"sessions\":[\"s-pdd\"]}}},\"taobao\":{\"accounts\":{\"tb_buyer_01\":{\"sessions\":[\"s-tb\"]}}},"
                + "\"i688\":{\"accounts\":{\"ali_buyer_01\":{\"sessions\":[\"s-ali\"]}}}}");
            var users = new PlatUser[]
            {
                Buyers.WithCookies(new PinUser("13800000001"), ".yangkeduo.com", "PDDAccessToken", "s-pdd"),
                Buyers.WithCookies(new TaoUser("tb_buyer_01"), ".taobao.com", "_nk_", "tb_buyer_01", "cookie2", "s-tb"),
                Buyers.WithCookies(new I688User("ali_buyer_01"), ".1688.com", "cookie2", "s-ali"),
                Buyers.WithCookies(new TaoUser("tb_lost"), ".taobao.com", "_nk_", "tb_lost", "cookie2", "gone"),
            };
            try
            {
                foreach (var user in users) Assert.True(await DbWorker.PlatUserDB.SaveCookie(user));
                var plats = new[] { EPlat.PinDD, EPlat.TaoBao, EPlat.I688 };
                string[] current = await Task.Run(() => NextRun.CurrentUsersAfterStart(plats, 30000));
                Assert.Equal(new[] { "13800000001", "tb_buyer_01", "ali_buyer_01" }, current);
            }
            finally
            {
                foreach (var user in users) await DbWorker.PlatUserDB.DeleteUser(user);
                Sites.Reset();
            }
        });
    }
}
