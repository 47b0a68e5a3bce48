/*
 * Parses TaoBao and Tmall responses into PlatItem objects in two stages. IsPunishH5 flags empty
 * content or content holding one of three markers. ParseH5 unwraps a mtopjsonp JSONP reply and
 * fills the item's identity, category, gallery, attributes, SKUs, sale status, sales, per-SKU
 * price and stock, postage and delivery time. It also returns a key cut from the description URL.
 * The detail parsers then take a later response and the same item, record the raw content and
 * their own method, and collect detail image URLs. Failures return a message string converted to
 * TRetInfo<PlatItem>.
 */
using System;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LumenWorks.Framework.IO.Csv;
using AppBase;
using AppBase.Common;
using AppBase.PlatUserDef;
using AppBase.PlatItemDef;
using AppBase.PlatCateDef;
using Base;

namespace AppBase.ItemAnalyze
{
    /// <summary>
    /// 淘宝商品, 解析工具
    /// </summary>
    public static partial class ItemParserTaoBao
    {
        /// <summary>
        /// 判定内容是否为反抓取界面
        /// </summary>
        /// <param name="content">HTML内容</param>
        /// <returns>判定结果</returns>
        public static bool IsPunishH5( string content )
        {
            // True for null or empty content, or when any of the three marker strings appears;
            // otherwise false.
            if ( string.IsNullOrEmpty(content) || 
                content.Contains("____tmd____") ||
                content.Contains("哎哟喂") ||
                content.Contains("浜诧紝灏忎簩姝ｅ繖锛屾粦鍔ㄤ竴涓嬮┈涓婂洖鏉?") ) return true;

            return false;
        }
        /// <summary>
        /// H5解析, 淘宝
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static TRetInfo<PlatItem> ParseH5( string content )
        {
            try
            {
                var item = new PlatItem(EPlat.TaoBao);
                item.BasicContent = content;
                item.BasicParser = ParseH5;

                // Captures everything from the bracket after mtopjsonp and its digits to the last
                // closing bracket, because the group is greedy and spans newlines. With no match,
                // json is empty and JObject.Parse below throws into the catch.
                var js_reg = new Regex("mtopjsonp[0-9]+\\((?<json>(.|\n)+)\\)");
                string json = js_reg.Match( content ).Groups["json"].Value;

                // An off-sale response returns at once with OnSaleStatus false, before ID or title
                // are set and without FormatAfterAnalyze.
                if ( json.Contains("detailplugin/expired.html?isInvalid=true") || json.Contains("商品已经下架") )
                {
                    // 商品下架
                    item.OnSaleStatus = false;
                    return item;
                }

                var jo = JObject.Parse( json );

                item.ID = jo["data"]["item"]["itemId"].Value<string>();
                item.Title = jo["data"]["item"]["title"].Value<string>();
                string cate_id = jo["data"]["item"]["categoryId"].Value<string>();
                item.SetCate(TaoBaoCateTree.Instance, cate_id);
                
                // 轮播图
                foreach (var img in jo["data"]["item"]["images"])
                {
                    var url = img.Value<string>();
                    item.GalleryUrls.AddCheck(url);
                }

                // 属性
                try
                {
                    // Only the first property group's list under this key is read. The surrounding
                    // try swallows any error, so a missing or differently shaped block leaves the
                    // attributes unset while parsing continues.
                    foreach (var props in jo["data"]["props"]["groupProps"][0]["基本信息"])
                    {
                        foreach(JProperty prop in props)
                        {
                            string name = prop.Name;
                            string value = prop.First.Value<string>();
                            // The first value for a name wins; later duplicates are skipped.
                            if(!item.Attributes.ContainsKey(name))
                            {
                                item.SetAttr(name, value);
                            }
                        }
                    }
                }
                catch
                {

                }

                // sku模型
                foreach (var skuProp in jo["data"]["skuBase"]["props"].CheckNull() )
                {
                    // Models are deduplicated by pid, and options within a model by vid. The
                    // option image comes from the image field.
                    string skuModel_id = skuProp["pid"].Value<string>();
                    string skuModel_name = skuProp["name"].Value<string>();

                    // 创建规格
                    if( !item.HasSkuModel(skuModel_id))
                    {
                        var skuModel = new SkuModel();
                        skuModel.ID = skuModel_id;
                        skuModel.Name = skuModel_name;

                        foreach (var op in skuProp["values"])
                        {
                            string skuOption_id = op["vid"].Value<string>();
                            string skuOption_name = op["name"].Value<string>();
                            if(!skuModel.HasOption(skuOption_id))
                            {
                                var skuOption = new SkuOption();
                                skuOption.ID = skuOption_id;
                                skuOption.Name = skuOption_name;
                                skuOption.ImageUrl = op.GetValue<string>("image");
                                skuModel.AddOption(skuOption);
                            }
                        }
                        item.AddSkuModel(skuModel);
                    }
                }

                // sku组合
                foreach (var skus in jo["data"]["skuBase"]["skus"].CheckNull() )
                {
                    string skuProd_id = skus["skuId"].Value<string>();
                    if(!item.HasSkuProduct(skuProd_id))
                    {
                        // propPath has the form pid:vid;pid:vid, e.g. 1:10;2:20 links one option
                        // from each of two models. These lookups depend on the models built in the
                        // loop above.
                        var skuProd_combins = skus["propPath"].Value<string>().Split(';');
                        var skuProd = new SkuProduct();
                        foreach (string combin in skuProd_combins)
                        {
                            var items = combin.Split(':');
                            string skuModel_id = items[0];
                            string skuOption_id = items[1];
                            var skuOption = item.GetSkuModel(skuModel_id).GetOption(skuOption_id);
                            skuProd.HookedOptions.Add(skuOption);
                        }
                        // The product id is stored here so the price loop below can find the
                        // product with GetSkuProduct.
                        skuProd.ID = skuProd_id;
                        item.AddSkuProduct( skuProd );
                    }
                }
                
                // 其他信息
                var subJO = JObject.Parse( jo["data"]["apiStack"][0]["value"].Value<string>() );
                // apiStack[0].value is itself a JSON string and is parsed a second time. When it
                // has a global member, global.data is used instead of the root.
                if ( subJO["global"] != null ) subJO = subJO["global"]["data"] as JObject;

                // 是否上架
                item.OnSaleStatus = subJO["trade"]["buyEnable"].Value<bool>();

                // 已销售
                if ( subJO["item"] != null )
                {
                    // The sold count comes from the vague sales text, passed through ExtractSold.
                    string vague_sell_count = subJO["item"].GetValue<string>("vagueSellCount");
                    item.SoldTotal =  StringTool.ExtractSold( vague_sell_count );
                }

                // 价格与库存
                foreach (JProperty sku in subJO["skuCore"]["sku2info"] )
                {
                    // sku2info maps SKU ids to objects holding price and quantity.
                    string skuProd_id = sku.Name;
                    int price = sku.Value["price"]["priceMoney"].Value<int>();
                    int stock = sku.Value["quantity"].Value<int>();

                    // Key 0 with no SKU products means an item without specs, and one product is
                    // created to carry its price and stock. For example, sku2info holding only 0
                    // yields a single product. Otherwise an existing product is updated, and an id
                    // with no matching product is ignored.
                    if( skuProd_id == "0"  && item.SkuProducts.Count == 0 )
                    {
                        var skuProd = new SkuProduct();
                        skuProd.SetPrice( price );
                        skuProd.SetStock( stock );
                        item.AddSkuProduct( skuProd );
                    }
                    else 
                    {
                        var skuProd = item.GetSkuProduct( skuProd_id );
                        if( skuProd != null )
                        {
                            skuProd.SetPrice( price );
                            skuProd.SetStock( stock );
                        }
                    }
                }

                // 发货地
                string send_from = subJO["delivery"].GetValue<string>("from");

                // 邮费
                string postage = subJO["delivery"].GetValue<string>("postage");
                // A missing postage becomes empty text before extraction.
                if(string.IsNullOrEmpty(postage))
                {
                    postage = string.Empty;
                }
                postage = StringTool.RegexExtract(postage, @"(?<money>[0-9\.]+)");
                item.SetPostage(StringTool.StringToFloat(postage));

                // 发货时间
                var full_content = content.Replace("\\\"", "\"");
                // Escaped quotes in the raw content are first turned into plain quotes so these
                // patterns can match JSON embedded as a string. logisticsTime is tried first, then
                // the fallback phrase.
                string delivery_time = StringTool.RegexExtract(full_content, "\"logisticsTime\":\"(?<value>.+?)\"");
                if( string.IsNullOrEmpty(delivery_time))
                {
                    delivery_time = StringTool.RegexExtract(full_content, ":\"付款后(?<value>.+?)内发货\"}");
                }
                item.DeliveryTime = StringTool.ExtractDeliveryHours( delivery_time );

                // 链接
                string detailUrl = jo["data"]["item"]["taobaoDescUrl"].Value<string>();
                // Keeps the text from the first f= up to the last &, because the group is greedy.
                // For example, ?f=abc&x=1 gives abc, but f=abc&g=1&h gives abc&g=1; with no match
                // the key is empty.
                detailUrl = (new Regex("f=(?<key>.+)&")).Match(detailUrl).Groups["key"].Value;

                item.FormatAfterAnalyze();
                // The extracted key travels as the message of the successful result, next to the
                // item.
                return new TRetInfo<PlatItem>(true, detailUrl, item);
            }
            catch(Exception ex)
            {
                GLogger.Exception( ex.ToString() );
                return "商品分析: 解析失败";
            }
        }
        /// <summary>
        /// 详情解析, model 6.0
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="item">商品对象</param>
        /// <returns>结果</returns>
        public static TRetInfo<PlatItem> ParseDetail_Model_6_0(string content, PlatItem item)
        {
            try
            {
                item.DetailContent = content;
                item.DetailParser = ParseDetail_Model_6_0;

                // Two shapes are handled: a JSONP reply with wdescContent pages, or content with
                // escaped src attributes.
                if( content.Contains("wdescContent") )
                {
                    var js_reg = new Regex("mtopjsonp[0-9]+\\((?<json>(.|\n)+)\\)");
                    JToken pages = JObject.Parse( js_reg.Match( content ).Groups["json"].Value )["data"]["wdescContent"]["pages"];

                    string desc = string.Empty;
                    foreach (var page in pages)
                    {
                        var c = page.Value<string>();
                        // Text pages add their first txt body to the description. Image pages add
                        // the text between the first > and the last <, e.g. <img
                        // size=1>//x/a.jpg</img> gives //x/a.jpg.
                        if(c.StartsWith("<txt>"))
                        {
                            var ptn = StringTool.RegexExtract(c, "<txt>(?<value>.+?)</txt>");
                            desc += ptn;
                        }
                        else if(c.StartsWith("<img"))
                        {
                            var r = new Regex(">(?<url>.+)<");
                            var match = r.Match(c);
                            if(match.Success)
                            {
                                var url = match.Groups["url"].Value;
                                item.DetailUrls.AddCheck(url);
                            }
                        }
                    }
                    // The description is replaced by the joined text, which is empty when there
                    // were no text pages.
                    item.Description = desc;
                }
                else 
                {
                    // Matches src=\"...\" written with backslash-escaped quotes, as found inside a
                    // string literal; no match at all counts as failure.
                    var r = new Regex("src=\\\\\"(?<link>.+?)\\\\\"");
                    var match = r.Match( content );
                    if( !match.Success ) return "商品详情: 解析失败";

                    for( ; match.Success ; match = match.NextMatch() )
                    {
                        var url = match.Groups["link"].Value;
                        item.DetailUrls.AddCheck( url );
                    }
                }

                return item;
            }
            catch( Exception ex )
            {
                GLogger.Exception( ex.ToString() );
                return "商品详情: 解析失败";
            }
        }
        /// <summary>
        /// 详情解析, model 7.0
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="item">商品对象</param>
        /// <returns>结果</returns>
        public static TRetInfo<PlatItem> ParseDetail_Model_7_0(string content, PlatItem item)
        {
            // This method has no try block, so an exception reaches the caller. Content and parser
            // are recorded before matching, so they stay on the item even when no URL is found.
            item.DetailContent = content;
            item.DetailParser = ParseDetail_Model_7_0;

            // Collects every picUrl value; the value ends at the next quote.
            var r = new Regex("\"picUrl\":\"(?<link>[^\"]+)\"");
            var match = r.Match( content );
            if( !match.Success ) return "商品详情: 解析失败";

            for( ; match.Success ; match = match.NextMatch() )
            {
                var url = match.Groups["link"].Value;
                item.DetailUrls.AddCheck( url );
            }

            return item;
        }
        /// <summary>
        /// 详情解析, tmall method 1
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="item">商品对象</param>
        /// <returns>结果</returns>
        public static TRetInfo<PlatItem> ParseDetail_Model_TM_1(string content, PlatItem item)
        {
            item.DetailContent = content;
            item.DetailParser = ParseDetail_Model_TM_1;

            // Only lazy-loaded images carrying the detail-image aria label count. The https:
            // prefix is outside the capture, so URLs are stored protocol-relative, starting with
            // //.
            var r = new Regex("<img class=\"lazyImg\" data-ks-lazyload=\"https:(?<link>//.+?)\".*?aria-label=\"商品详情图\"/>");
            var match = r.Match( content );
            if( !match.Success ) return "商品详情: 解析失败";

            for( ; match.Success ; match = match.NextMatch() )
            {
                var url = match.Groups["link"].Value;
                item.DetailUrls.AddCheck( url );
            }

            return item;
        }
        /// <summary>
        /// 详情解析, tmall method 2
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="item">商品对象</param>
        /// <returns>结果</returns>
        public static TRetInfo<PlatItem> ParseDetail_Model_TM_2(string content, PlatItem item)
        {
            item.DetailContent = content;
            item.DetailParser = ParseDetail_Model_TM_2;

            // Takes every img src value in the content, with no filter on which images they are.
            var r = new Regex("img src=\"(?<url>.+?)\"");
            var match = r.Match( content );
            if( !match.Success ) return "商品详情: 解析失败";

            for( ; match.Success ; match = match.NextMatch() )
            {
                var url = match.Groups["url"].Value;
                item.DetailUrls.AddCheck( url );
            }

            return item;
        }
    }
}
