using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppBase.Common;
using AppBase.ItemAnalyze;
using AppBase.PlatItemDef;
using AppBase.PlatUserDef;
using Base;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class PinDDTests
    {
        internal static void AssertWorldItem(PlatItem item)
        {
            Assert.Equal("100001", item.ID);
            Assert.Equal("纯棉短袖T恤男夏季宽松", item.Title);
            Assert.True(item.IsOnSale);
            Assert.Equal(12000, item.SoldTotal);
            Assert.Equal("棉", item.GetAttr("材质"));
            Assert.Equal("夏季#春季", item.GetAttr("适用季节"));
            Assert.Equal(new[] { "颜色", "尺码" }, item.SkuModels.Select(m => m.Name));
            Assert.Equal(new[] { "白色", "黑色" }, item.SkuModels[0].Options.Select(o => o.Name));
            Assert.Equal(4, item.SkuProducts.Count);
            var blackL = item.GetSkuProductByOptionPath("黑色,L");
            Assert.Equal(35.9f, blackL.Price);
            Assert.Equal(20, blackL.Stock);
            Assert.False(item.GetSkuProductByOptionPath("黑色,M").IsOnSale);
            Assert.Equal(29.9f, item.MinPrice);
            Assert.Equal(35.9f, item.MaxPrice);
            Assert.Equal(170, item.TotalStock);
            Assert.Equal(new[] { "https://img.pddpic.com/g/100001/main1.png", "https://img.pddpic.com/g/100001/main2.png" }, item.GalleryUrls);
            Assert.Equal("9102", item.LeafCate.Id);
        }

        [Fact]
        public Task AnalyzesThePageAnonymously() => Host.Run(async () =>
        {
            var steps = new List<string>();
            var ret = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Default, false, s => steps.Add(s));
            Assert.True(ret, ret.Message);
            var item = ret.Result;
            AssertWorldItem(item);
            Assert.Equal(new[] { "https://img.pddpic.com/g/100001/detail1.png" }, item.DetailUrls);
            Assert.Equal("5001", item.MallID);
            Assert.Equal("棉趣服饰旗舰店", item.MallName);
            Assert.Equal(86, item.MallItemCount);
            Assert.Equal(250000, item.MallSoldTotal);
            Assert.Contains("商品分析: 完成", steps);
        });

        [Fact]
        public Task AnalyzesThroughTheCurrentBuyer() => Host.Run(async () =>
        {
            Sites.Merge("{'pindd':{'items':{'100001':{'need_login':true}},'accounts':{'13800000001':{'sessions':['pdd-token-1']}}}}".Replace('\'', '"'));
            var user = new PinUser("13800000001");
            try
            {
                var anonymous = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Default);
                Assert.False(anonymous);
                Assert.Contains("验证页面", anonymous.Message);

                Buyers.Current(Buyers.WithCookies(user, ".yangkeduo.com", "PDDAccessToken", "pdd-token-1"));
                Assert.Same(user, PinUserMgr.Instance.CurrentUser);

                var ret = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Buyer);
                Assert.True(ret, ret.Message);
                AssertWorldItem(ret.Result);
            }
            finally
            {
                await PinUserMgr.Instance.DeleteUser(user.Account);
                Sites.Reset();
            }
        });

        [Fact]
        public Task Vip6NeedsAPaidKey() => Host.Run(async () =>
        {
            var refused = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Vip6);
            Assert.False(refused);
            Assert.Contains("未付费", refused.Message);
            try
            {
                Sites.Merge("{\"vip\":{\"keys\":{\"" + Define.vip_key_six + "\":{\"paid\":true}}}}");
                var ret = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Vip6);
                Assert.True(ret, ret.Message);
                AssertWorldItem(ret.Result);
                Assert.Equal("https://img.pddpic.com/g/100001/white.png", ret.Result.GetSkuProductByOptionPath("白色,M").ImageUrl);
            }
            finally
            {
                Sites.Reset();
            }
        });

        [Fact]
        public Task OffSaleItemIsNotOnSale() => Host.Run(async () =>
        {
            var ret = await ItemAnalyzeTool.AnalyzePinDDItem("100002", EAnalyzeMethod_PinDD.Default);
            Assert.True(ret, ret.Message);
            Assert.False(ret.Result.IsOnSale);
        });

        [Fact]
        public Task PreSaleDayThatHasPassedIsNextYears() => Host.Run(async () =>
        {
            var shipBy = System.DateTime.Today.AddDays(-1);
            Sites.Merge("{\"pindd\":{\"items\":{\"100001\":{\"title\":\"【" + shipBy.Month + "月" + shipBy.Day + "日发完】纯棉短袖T恤男夏季宽松\"}}}}");
            try
            {
                var ret = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Default);
                Assert.True(ret, ret.Message);
                Assert.Equal("纯棉短袖T恤男夏季宽松", ret.Result.Title);
                Assert.Equal(shipBy.AddYears(1).ToDayCeiling().ToTimeStamp_S(), ret.Result.PreSaleStamp);
            }
            finally
            {
                Sites.Reset();
            }
        });

        [Fact]
        public Task AntiCrawlPageFailsOrIsPassedByHand() => Host.Run(async () =>
        {
            Sites.Merge("{\"pindd\":{\"items\":{\"100001\":{\"punish\":true}}}}");
            try
            {
                var failed = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Default, false);
                Assert.False(failed);
                Assert.Contains("验证页面", failed.Message);

                var displayer = Host.Instance.Displayer;
                var analysis = ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Default, true);
                while (displayer.Browsers.Count == 0) await Task.Delay(20);
                Assert.False(analysis.IsCompleted);
                Sites.Merge("{\"pindd\":{\"items\":{\"100001\":{\"punish\":null}}}}");
                displayer.CloseBrowser(displayer.Browsers[0]);
                var ret = await analysis;
                Assert.True(ret, ret.Message);
                AssertWorldItem(ret.Result);
            }
            finally
            {
                Sites.Reset();
            }
        });
    }
}
