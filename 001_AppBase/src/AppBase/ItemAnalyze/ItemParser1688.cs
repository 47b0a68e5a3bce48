/*
 * Parses 1688 mobile item pages into a PlatItem. ParseH5 reads the JSON assigned to
 * window.__INIT_DATA and uses GetNode to find page components by componentType. From them it fills
 * id, title, sales, images, attributes, SKU models and products, and postage, and returns the item
 * with a detail URL. ParseH5Detail takes further content and an existing item and adds image URLs
 * to it. Both record the raw content and themselves as parser on the item, and turn any exception
 * into a logged failure message.
 */
using AppBase.Common;
using AppBase.PlatItemDef;
using Base;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AppBase.ItemAnalyze
{
    public static class ItemParser1688
    {
        /// <summary>
        /// Delegates to the TaoBao check, so both platforms share one rule.
        /// </summary>
        public static bool IsPunishH5(string content)
        {
            return ItemParserTaoBao.IsPunishH5(content);
        }

        /// <summary>
        /// Each child of j_data is cast to JProperty, so j_data must be a JSON object. Returns the
        /// first non-empty value whose componentType equals type, or null when none matches.
        /// Callers index the result directly, so a missing component ends in ParseH5's catch.
        /// </summary>
        private static JToken GetNode(JToken j_data, string type)
        {
            foreach (JToken j_node in j_data)
            {
                JToken j_value = ((JProperty)j_node).Value;
                if (!j_value.HasValues)
                    continue;

                string t = JsonExt.GetValue<string>(j_value, "componentType");
                if (!string.IsNullOrEmpty(t) && t == type)
                {
                    return j_value;
                }
            }
            return null;
        }

        public static TRetInfo<PlatItem> ParseH5(string content)
        {
            try
            {
                PlatItem item = new PlatItem(EPlat.I688);
                item.BasicContent = content;
                item.BasicParser = ParseH5;

                //商品已下架
                if (content.Contains(@"detail-404-image") || content.Contains(@"error: path load failed"))
                {
                    // Off-shelf pages return early with only the raw content set.
                    // FormatAfterAnalyze is not called on this path.
                    item.OnSaleStatus = false;
                    return item;
                }

                // Captures everything after the assignment up to the first newline, so the JSON
                // must sit on one line. The unescaped dots in the pattern match any character.
                string g_data = StringTool.RegexExtract(content, @"window.__INIT_DATA=(?<value>.+?)\n");
                JObject j_data = JObject.Parse(g_data);
                //globalData
                JToken g_global = j_data["globalData"];
                //data
                JToken g_data_ui = j_data["data"];
                //基础信息
                JToken g_base = GetNode(g_data_ui, "@ali/cmod-od-top");
                //商品详情
                JToken g_desc = GetNode(g_data_ui, "@ali/cmod-od-wap-offer-title");
                //物流信息
                JToken g_logistics = GetNode(g_data_ui, "@ali/cmod-od-wap-offer-logistics");


                item.ID = g_base["data"]["offerInfoModel"]["offerId"].Value<string>();
                item.Title = g_base["data"]["offerInfoModel"]["title"].Value<string>();
                item.SoldTotal = JsonExt.GetValue<int>(g_desc["data"], "selledNumber");
                item.HasConsign = g_global["hasConsignReation"].Value<bool>();

                foreach (var img in g_base["data"]["offerImgList"])
                {
                    item.GalleryUrls.AddCheck(img.Value<string>());
                }

                JToken g_attr = GetNode(g_data_ui, "@ali/cmod-od-wap-offer-attribute");
                foreach (var attr in g_attr["data"]["propsList"])
                {
                    string name = JsonExt.GetValue<string>(attr, "name");
                    string value = JsonExt.GetValue<string>(attr, "value");
                    item.SetAttr(name, value);
                }

                Dictionary<string, SkuOption> optionCache = new Dictionary<string, SkuOption>();
                // Each skuProps entry becomes a SkuModel named after its prop. A prop already on
                // the item is skipped along with all its values. optionCache maps option names to
                // options across every model, and the skuInfoMap pass below resolves names through
                // it.
                foreach (var j in g_global["skuModel"]["skuProps"].CheckNull())
                {
                    string k_sku = j["prop"].Value<string>();
                    if (!item.HasSkuModel(k_sku))
                    {
                        SkuModel model = new SkuModel();
                        model.ID = k_sku;
                        model.Name = k_sku;
                        item.AddSkuModel(model);

                        foreach (var k in j["value"])
                        {
                            string v = k["name"].Value<string>();

                            if (!model.HasOption(v))
                            {
                                SkuOption option = new SkuOption();
                                option.ID = v;
                                option.Name = v;
                                option.ImageUrl = JsonExt.GetValue<string>(k, "imageUrl");
                                model.AddOption(option);

                                optionCache[v] = option;
                            }
                        }
                    }
                }

                foreach (JProperty j in g_global["skuModel"]["skuInfoMap"].CheckNull())
                {
                    string k_sku = j.Value["specId"].Value<string>();
                    if (!item.HasSkuProduct(k_sku))
                    {
                        SkuProduct product = new SkuProduct();
                        product.ID = k_sku;
                        product.SetPrice(j.Value["discountPrice"].Value<float>());
                        product.SetStock(j.Value["canBookCount"].Value<int>());

                        // skuInfoMap keys are option names joined by an HTML-escaped '>', so
                        // 红色&gt;XL splits into 红色 and XL. A name missing from optionCache throws
                        // KeyNotFoundException and fails the whole parse.
                        foreach (var option in j.Name.Split(new string[] { @"&gt;" }, StringSplitOptions.None))
                        {
                            product.HookedOptions.Add(optionCache[option]);
                        }

                        item.AddSkuProduct(product);
                    }
                }

                string logistics = JsonExt.GetValue<string>(g_logistics["data"], "logistics");
                // Takes the first run of digits and dots in the logistics text, so 运费 8.00元 gives
                // 8.00, which is then converted to a float.
                string postage = StringTool.RegexExtract(logistics, @"([0-9.]+)");
                item.SetPostage(StringTool.StringToFloat(postage));

                // GetNode's result is indexed directly, so a page without the basic-description
                // component fails the parse.
                string detailUrl = JsonExt.GetValue<string>(GetNode(g_data_ui, "@ali/cmod-odw-basic-description")["data"], "detailUrl");

                item.FormatAfterAnalyze();
                // This result is built explicitly with success true and detailUrl as its string
                // argument. The early off-shelf return carries only the item.
                return new TRetInfo<PlatItem>(true, detailUrl, item);
            }
            catch (Exception e)
            {
                GLogger.Exception(e.ToString());
                return "商品分析: 解析失败";
            }
        }

        public static TRetInfo<PlatItem> ParseH5Detail(string content, PlatItem item)
        {
            try
            {
                item.DetailContent = content;
                item.DetailParser = ParseH5Detail;

                // Matches src=\"...\" with backslash-escaped quotes, as found inside a JS or JSON
                // string. For example, src=\"a.jpg\" yields a.jpg, and the lazy group stops at the
                // first escaped quote.
                Regex regex = new Regex(@"src=\\""(?<url>.+?)\\""");
                for (Match m = regex.Match(content); m.Success; m = m.NextMatch())
                {
                    string url = m.Groups["url"].Value;
                    item.DetailUrls.AddCheck(url);
                }

                // Returns the same item instance that was passed in, with DetailUrls extended.
                // FormatAfterAnalyze is not called here.
                return item;
            }
            catch (Exception e)
            {
                GLogger.Exception(e.ToString());
                return "商品分析: 解析失败";
            }
        }

    }
}
