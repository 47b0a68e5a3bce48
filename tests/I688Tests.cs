using System.Linq;
using System.Threading.Tasks;
using AppBase.ItemAnalyze;
using AppBase.PlatItemDef;
using AppBase.PlatUserDef;
using Base;
using Xunit;

namespace Tests
{
    [Collection("Host")]
    public class I688Tests
    {
        static void AssertWorldOffer(PlatItem item)
        {
            Assert.Equal("700001", item.ID);
            Assert.Equal("加厚帆布收纳袋 厂家直销", item.Title);
            Assert.Equal(1200, item.SoldTotal);
            Assert.True(item.HasConsign);
            Assert.Equal(8f, item.Postage);
            Assert.Equal("帆布", item.GetAttr("材质"));
            Assert.Equal(new[] { "颜色", "尺寸" }, item.SkuModels.Select(m => m.Name));
            Assert.Equal("https://cbu01.alicdn.com/img/700001/grey.png", item.SkuModels[0].Options[1].ImageUrl);
            var small = item.GetSkuProductByOptionPath("米白,小号");
            Assert.Equal(9.8f, small.Price);
            Assert.Equal(500, small.Stock);
            Assert.Equal(4, item.SkuProducts.Count);
            Assert.False(item.GetSkuProductByOptionPath("灰色,小号").IsOnSale);
            Assert.Equal(800, item.TotalStock);
            Assert.Equal(2, item.GalleryUrls.Count);
        }

        [Fact]
        public Task AnalyzesTheOfferPageWithItsDetail() => Host.Run(async () =>
        {
            var ret = await ItemAnalyzeTool.Analyze1688Item("700001", EAnalyzeMethod_1688.Default, needDetail: true);
            Assert.True(ret, ret.Message);
            AssertWorldOffer(ret.Result);
            Assert.Equal(new[] { "https://cbu01.alicdn.com/img/700001/detail1.png", "https://cbu01.alicdn.com/img/700001/detail2.png" }, ret.Result.DetailUrls);
        });

        [Fact]
        public Task AnalyzesThroughTheCurrentBuyer() => Host.Run(async () =>
        {
            Sites.Merge("{\"i688\":{\"items\":{\"700001\":{\"need_login\":true}},\"accounts\":{\"ali_buyer_01\":{\"sessions\":[\"ali-session-1\"]}}}}");
            var user = new I688User("ali_buyer_01");
            try
            {
                Assert.False(await ItemAnalyzeTool.Analyze1688Item("700001", EAnalyzeMethod_1688.Default));
                Buyers.WithCookies(user, ".1688.com", "cookie2", "ali-session-1");
                user.Cookies.SetCookie(new TCookie { Name = "cookie2", Value = "someone-else", Domain = ".taobao.com", Path = "/" });
                Buyers.Current(user);
                var ret = await ItemAnalyzeTool.Analyze1688Item("700001");
                Assert.True(ret, ret.Message);
                AssertWorldOffer(ret.Result);
                Assert.Empty(ret.Result.DetailUrls);
            }
            finally
            {
                await I688UserMgr.Instance.DeleteUser(user.Account);
                Sites.Reset();
            }
        });

        [Fact]
        public Task OffSaleOfferIsNotOnSale() => Host.Run(async () =>
        {
            var ret = await ItemAnalyzeTool.Analyze1688Item("700002", EAnalyzeMethod_1688.Default, needDetail: true);
            Assert.True(ret, ret.Message);
            Assert.False(ret.Result.IsOnSale);
        });
    }
}
