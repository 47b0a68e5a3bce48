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
    public class TaoBaoTests
    {
        /// <summary>A Taobao buyer logged in as the login page leaves it: nick, session and token cookies, current in TaoUserMgr.</summary>
        internal static TaoUser LoggedInBuyer(string token = "tb-token-1", long tokenExpiry = 4102444800000)
        {
            Sites.Merge("{\"taobao\":{\"accounts\":{\"tb_buyer_01\":{\"sessions\":[\"tb-session-1\"]}},\"tokens\":{\"" + token + "\":" + tokenExpiry + "}}}");
            return Buyers.Current(Buyers.WithCookies(new TaoUser("tb_buyer_01"), ".taobao.com",
                "_nk_", "tb_buyer_01", "cookie2", "tb-session-1", "_m_h5_tk", token + "_" + tokenExpiry));
        }

        static void AssertWorldItem(PlatItem item)
        {
            Assert.Equal("600001", item.ID);
            Assert.Equal("北欧陶瓷马克杯大容量", item.Title);
            Assert.Equal("50002812", item.LeafCate.Id);
            Assert.Equal("北欧 简约", item.GetAttr("风格"));
            Assert.Equal(new[] { "颜色分类", "容量" }, item.SkuModels.Select(m => m.Name));
            Assert.Equal("https://img.alicdn.com/i/600001/green.png", item.SkuModels[0].Options[1].ImageUrl);
            Assert.Equal(45f, item.GetSkuProductByOptionPath("雾白,500ml").Price);
            Assert.Equal(25, item.TotalStock);
            Assert.Equal(300, item.SoldTotal);
            Assert.Equal(6f, item.Postage);
            Assert.Equal(48, item.DeliveryTime);
            Assert.Equal(2, item.GalleryUrls.Count);
            Assert.True(item.IsOnSale);
        }

        static void AssertWorldDetail(PlatItem item)
        {
            Assert.Equal(new[] { "https://img.alicdn.com/i/600001/detail1.png", "https://img.alicdn.com/i/600001/detail2.png" }, item.DetailUrls);
            Assert.Equal("手工釉下彩, 微波炉可用", item.Description);
        }

        [Fact]
        public Task AnalyzesThroughTheUnsignedApi() => Host.Run(async () =>
        {
            var ret = await ItemAnalyzeTool.AnalyzeTaoBaoItem("600001");
            Assert.True(ret, ret.Message);
            AssertWorldItem(ret.Result);
            Assert.Empty(ret.Result.DetailUrls);

            ret = await ItemAnalyzeTool.AnalyzeTaoBaoItem("600001", needDetail: true);
            Assert.True(ret, ret.Message);
            AssertWorldDetail(ret.Result);
        });

        [Fact]
        public Task AnalyzesThroughTheBuyerWhenTheUnsignedApiIsRefused() => Host.Run(async () =>
        {
            Sites.Merge("{\"taobao\":{\"punish_unsigned\":true}}");
            var user = LoggedInBuyer();
            try
            {
                var ret = await ItemAnalyzeTool.AnalyzeTaoBaoItem("600001", needDetail: true);
                Assert.True(ret, ret.Message);
                AssertWorldItem(ret.Result);
                AssertWorldDetail(ret.Result);
            }
            finally
            {
                await TaoUserMgr.Instance.DeleteUser(user.Account);
                Sites.Reset();
            }
        });

        [Fact]
        public Task FailsWhenEveryWorkerFails() => Host.Run(async () =>
        {
            var ret = await ItemAnalyzeTool.AnalyzeTaoBaoItem("699999");
            Assert.False(ret);
            Assert.StartsWith("商品分析", ret.Message);
        });

        [Fact]
        public void ParsesDetailFormatsNoTaskFetches()
        {
            var item = new PlatItem(AppBase.Common.EPlat.TaoBao);
            Assert.True(ItemParserTaoBao.ParseDetail_Model_7_0("[{\"picUrl\":\"https://img.alicdn.com/a.jpg\"},{\"picUrl\":\"https://img.alicdn.com/d.jpg\"}]", item));
            Assert.True(ItemParserTaoBao.ParseDetail_Model_TM_1("<img class=\"lazyImg\" data-ks-lazyload=\"https://img.alicdn.com/b.jpg\" alt=\"x\" aria-label=\"商品详情图\"/>", item));
            Assert.True(ItemParserTaoBao.ParseDetail_Model_TM_2("<p><img src=\"https://img.alicdn.com/c.jpg\"></p>", item));
            Assert.Equal(new[] { "https://img.alicdn.com/a.jpg", "https://img.alicdn.com/d.jpg", "//img.alicdn.com/b.jpg", "https://img.alicdn.com/c.jpg" }, item.DetailUrls);
            Assert.False(ItemParserTaoBao.ParseDetail_Model_7_0("nothing", item));
            Assert.False(ItemParserTaoBao.ParseDetail_Model_TM_2("nothing", item));

            var vip = ItemParserTaoBao.ParseVip6("{\"data\":{\"goods_id\":\"7\",\"title\":\"杯\",\"cate_id\":\"50002812\",\"main_figures\":[\"https://img.alicdn.com/m.jpg\"]," +
                "\"properties\":[{\"key\":\"材质\",\"values\":[\"陶瓷\"]}],\"sku_big_types\":[{\"pid\":\"1\",\"pname\":\"颜色\",\"values\":[{\"vid\":\"11\",\"vname\":\"白\"},{\"vid\":\"12\",\"vname\":\"绿\"}]}]," +
                "\"sku_products\":[{\"id\":\"s1\",\"price\":3900,\"quantity\":5,\"skus\":\"1:11\"},{\"id\":\"s2\",\"price\":4500,\"quantity\":0,\"skus\":\"1:12\"}],\"postage\":\"快递 6.00\"}}");
            Assert.True(vip, vip.Message);
            Assert.Equal("50002812", vip.Result.LeafCate.Id);
            Assert.Equal(39f, vip.Result.GetSkuProductByOptionPath("白").Price);
            Assert.Equal(6f, vip.Result.Postage);
            Assert.True(ItemParserTaoBao.ParseVip6Detail("{\"data\":[\"https://img.alicdn.com/d.jpg\"]}", vip.Result));
            Assert.Equal(new[] { "https://img.alicdn.com/d.jpg" }, vip.Result.DetailUrls);
            Assert.False(ItemParserTaoBao.ParseVip6("not json"));

            Assert.True(ItemParserTaoBao.IsPunishH5("<script>var ____tmd____ = 1;</script>"));
            Assert.False(ItemParserTaoBao.IsPunishH5("mtopjsonp1({\"ret\":[\"SUCCESS::调用成功\"]})"));
        }
    }
}
