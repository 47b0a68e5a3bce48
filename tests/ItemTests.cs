using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppBase.Common;
using AppBase.ItemAnalyze;
using AppBase.PlatItemDef;
using Xunit;

namespace Tests
{
    /// <summary>What a seller does with an analysed item.</summary>
    [Collection("Host")]
    public class ItemTests
    {
        static async Task<PlatItem> Analysed()
        {
            var ret = await ItemAnalyzeTool.AnalyzePinDDItem("100001", EAnalyzeMethod_PinDD.Default);
            Assert.True(ret, ret.Message);
            return ret.Result;
        }

        [Fact]
        public Task ReparsesAndMergesModels() => Host.Run(async () =>
        {
            var item = await Analysed();
            var copy = item.Reparse();
            Assert.NotSame(item, copy);
            PinDDTests.AssertWorldItem(copy);

            copy.MergeModelUntil(1);
            Assert.Single(copy.SkuModels);
            Assert.Equal(new[] { "白色,M", "黑色,M", "白色,L", "黑色,L" }, copy.SkuModels[0].Options.Select(o => o.Name));
            Assert.All(copy.SkuProducts, s => Assert.Single(s.HookedOptions));
            Assert.Equal(35.9f, copy.GetSkuProductByOptionPath("黑色,L").Price);
        });

        [Fact]
        public Task RejectsOptionsAndTheirSkus() => Host.Run(async () =>
        {
            var item = await Analysed();

            var few = item.Reparse();
            few.RejectTooMuchOptions(2);
            Assert.Equal(new[] { "黑色,M", "黑色,L" }, few.SkuProducts.Select(s => s.OptionPath));

            var shortNames = item.Reparse();
            shortNames.SkuModels[1].Options[1].Name = "加大加肥款XXXL";
            shortNames.RejectOptionWithLongName(10);
            Assert.Equal(new[] { "M" }, shortNames.SkuModels[1].Options.Select(o => o.Name));
            Assert.Equal(new[] { "白色,M", "黑色,M" }, shortNames.SkuProducts.Select(s => s.OptionPath));

            var filtered = item.Reparse();
            filtered.RejectOptionWithFilterWord("黑");
            Assert.Equal(new[] { "白色" }, filtered.SkuModels[0].Options.Select(o => o.Name));
            Assert.Equal(2, filtered.SkuProducts.Count);
            filtered.RejectOptionWithFilterWord();
            Assert.Equal(2, filtered.SkuProducts.Count);

            // a model with one option is dropped, its skus stay
            var single = item.Reparse();
            var edition = new SkuModel { ID = "m3", Name = "版本" };
            edition.AddOption(new SkuOption { ID = "o3", Name = "标准版" });
            single.AddSkuModel(edition);
            single.SkuProducts.ForEach(s => s.HookedOptions.Add(edition.Options[0]));
            single.RejectModelWithOneOption();
            Assert.Equal(2, single.SkuModels.Count);
            Assert.Equal(new[] { "白色,M", "白色,L", "黑色,M", "黑色,L" }, single.SkuProducts.Select(s => s.OptionPath));
        });

        [Fact]
        public Task TakesCheapAndDearestSkusOffSale() => Host.Run(async () =>
        {
            var item = await Analysed();
            Assert.Equal(3, item.OnSaleSkuCount); // 黑色,M has no stock

            // a sku without a price goes off sale, without stock, at the lowest price; with no price at all, every price is 0
            var unpriced = item.Reparse();
            unpriced.GetSkuProductByOptionPath("白色,L").SetPrice(0);
            unpriced.FormatAfterAnalyze();
            Assert.Equal(120, unpriced.TotalStock);
            Assert.Equal(29.9f, unpriced.GetSkuProductByOptionPath("白色,L").Price);
            unpriced.SkuProducts.ForEach(s => s.SetPrice(0));
            unpriced.FormatAfterAnalyze();
            Assert.False(unpriced.IsOnSale);
            Assert.All(unpriced.SkuProducts, s => Assert.Equal(0f, s.Price));

            item.OffSaleCheapSku(30);
            Assert.False(item.GetSkuProductByOptionPath("白色,M").IsOnSale);
            Assert.True(item.GetSkuProductByOptionPath("白色,L").IsOnSale);

            item.OffSaleMaxPriceSku();
            var dearest = item.GetSkuProductByOptionPath("黑色,L");
            Assert.False(dearest.IsOnSale);
            Assert.Equal(0, dearest.Stock);
            Assert.Equal(29.9f, dearest.Price);
        });

        [Fact]
        public void KeepsItsSources()
        {
            var item = new PlatItem(EPlat.PinDD);
            Assert.False(item.SrcItem.IsLegal);
            item.SetSources(new List<SrcItemInfo> { new SrcItemInfo(EPlat.TaoBao, "1"), new SrcItemInfo(EPlat.Unknown, "2"), new SrcItemInfo(EPlat.I688, "3") });
            Assert.Equal(2, item.SourceList.Count);
            Assert.Equal("1", item.SourceID);
            Assert.True(item.AddSource(new SrcItemInfo(EPlat.PinDD, "4")));
            Assert.False(item.AddSource(new SrcItemInfo(EPlat.TaoBao, "")));
            Assert.Equal("http://mobile.yangkeduo.com/goods.html?goods_id=4", item.SourceLink);
        }

        [Fact]
        public void TurnsLinksIntoItemsAndBack()
        {
            var links = new Dictionary<string, (EPlat, string)>
            {
                { "https://item.taobao.com/item.htm?spm=a1z10&id=520813250866", (EPlat.TaoBao, "520813250866") },
                { "https://detail.tmall.com/item.htm?id=45678&skuId=1", (EPlat.TaoBao, "45678") },
                { "https://mobile.yangkeduo.com/goods.html?goods_id=100001&page_from=1", (EPlat.PinDD, "100001") },
                { "https://detail.1688.com/offer/578835614474.html?spm=a26", (EPlat.I688, "578835614474") },
                { "https://weidian.com/item.html?itemID=42", (EPlat.WeiDian, "42") },
            };
            foreach (var pair in links)
            {
                Assert.True(PlatTool.LinkToItem(pair.Key, out EPlat plat, out string id));
                Assert.Equal(pair.Value, (plat, id));
                Assert.Equal(pair.Value, (PlatTool.LinkToPlat(PlatTool.FormatItemLink(pair.Key)), PlatTool.LinkToItemId(PlatTool.ItemToLink(plat, id, true))));
                PlatTool.KeyToItem(PlatTool.ItemToKey(plat, id), out EPlat keyPlat, out string keyId);
                Assert.Equal(pair.Value, (keyPlat, keyId));
                Assert.Equal(plat, PlatTool.NameToPlat(PlatTool.ECPlatToBrief(plat)));
            }
            Assert.Equal("https://item.taobao.com/item.htm?id=45678", PlatTool.FormatItemLink("https://detail.tmall.com/item.htm?id=45678&skuId=1"));
            Assert.Equal("https://m.1688.com/offer/9.html", PlatTool.ItemToLink(EPlat.I688, "9", true));
            Assert.Equal("I6-578835614474", PlatTool.LinkToBrief("https://detail.1688.com/offer/578835614474.html"));
            Assert.False(PlatTool.IsItemLink("https://example.com/item.htm?id=1"));
            Assert.Equal(string.Empty, PlatTool.FormatItemLink("https://item.taobao.com/item.htm"));
        }
    }
}
