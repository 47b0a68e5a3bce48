/*
 * Turns PinDD item data into a PlatItem from two sources. ParseWeb reads a web page that embeds
 * JSON in window.rawData, and ParseVip6 reads a JSON document with a data object. IsPunishWeb
 * inspects the same embedded JSON and reports pages without usable goods data. Both parsers copy
 * id, title, category, attributes, images and SKUs, creating SKU models and options on demand from
 * each SKU's specs so they are shared across products. ParseWeb also strips a pre-sale marker from
 * the title and reads shop fields; failures in either parser are logged and returned as a message.
 */
using AppBase.Common;
using AppBase.PlatCateDef;
using AppBase.PlatItemDef;
using Base;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AppBase.ItemAnalyze
{
    public static class ItemParserPinDD
    {
        /// <summary>
        /// Returns true for empty content, a null rawData, a needLogin flag, a missing goods node,
        /// or any exception while parsing. A false result means the page carries a goods node.
        /// </summary>
        public static bool IsPunishWeb(string content)
        {
            try
            {
                if (string.IsNullOrEmpty(content))
                    return true;

                // The greedy .+ runs to the last semicolon on the same line, since . does not
                // cross newlines. With no match the group is empty, JObject.Parse throws, and the
                // catch returns true.
                var regex = new Regex("window.rawData=(?<json>.+);");
                string jStr = regex.Match(content).Groups["json"].Value;
                // Both forms are checked because the capture keeps any space that follows the
                // equals sign.
                if (jStr == " null" || jStr == "null")
                    return true;

                JToken initDataObj = JObject.Parse(jStr)["store"]["initDataObj"];
                if (JsonExt.GetValue<bool>(initDataObj, "needLogin", false))
                    return true;

                JToken j_goods = initDataObj["goods"];
                if (j_goods == null)
                    return true;

                // An off-shelf item counts only when both catID and goodsName are empty. With
                // either one present this returns false, and ParseWeb then records the item as not
                // on sale.
                if (JsonExt.GetValue<string>(j_goods, "statusExplain").Contains("下架")
                    || JsonExt.GetValue<int>(j_goods, "status") == 5)
                {
                    return string.IsNullOrEmpty(JsonExt.GetValue<string>(j_goods, "catID"))
                        && string.IsNullOrEmpty(JsonExt.GetValue<string>(j_goods, "goodsName"));
                }

                return false;
            }
            catch
            {
                return true;
            }
        }

        public static TRetInfo<PlatItem> ParseWeb(string content)
        {
            try
            {
                PlatItem item = new PlatItem(EPlat.PinDD);
                item.BasicContent = content;
                item.BasicParser = ParseWeb;

                //window.rawData标签
                var regex = new Regex("window.rawData=(?<json>.+);");
                // Unlike IsPunishWeb, a missing match or a null rawData here throws and lands in
                // the catch.
                JToken initDataObj = JObject.Parse(regex.Match(content).Groups["json"].Value)["store"]["initDataObj"];

                // A blank flag, or the off-shelf status below, returns the item with only the raw
                // content and OnSaleStatus false, skipping FormatAfterAnalyze.
                if (JsonExt.GetValue<bool>(initDataObj, "blank", false))
                {
                    item.OnSaleStatus = false;
                    return item;
                }

                JToken token = initDataObj["goods"];
                if (JsonExt.GetValue<string>(token, "statusExplain").Contains("下架")
                    || JsonExt.GetValue<int>(token, "status") == 5)
                {
                    item.OnSaleStatus = false;
                    return item;
                }

                item.ID = JsonExt.GetValue<string>(token, "goodsID");

                item.Title = token["goodsName"].Value<string>();

                item.Description = JsonExt.GetValue<string>(token, "goodsDesc");

                item.OnSaleStatus = token["isOnSale"].Value<bool>();

                // A catID4 of "0" falls back to catID3 as the id passed to SetCate.
                string cateId = token["catID4"].Value<string>();
                if (cateId == "0")
                    cateId = token["catID3"].Value<string>();

                item.SetCate(PinDDCateTree.Instance, cateId);

                string sold = JsonExt.GetValue<string>(token, "sideSalesTip");
                item.SoldTotal = StringTool.ExtractSold(sold);

                // Each property's values are joined with #, so key 材质 with values 棉 and 麻 becomes
                // 棉#麻.
                foreach (JToken cobj in JsonExt.GetChild(token, "goodsProperty"))
                {
                    var propList = new List<string>();
                    foreach (JToken ccobj in cobj["values"])
                    {
                        propList.Add(ccobj.Value<string>());
                    }
                    string name = cobj["key"].Value<string>();
                    string value = string.Join("#", propList.ToArray());
                    item.SetAttr(name, value);
                }

                item.ThumbUrl = token["thumbUrl"].Value<string>();

                // topGallery entries are either objects with a url field or plain strings, and
                // HasValues tells them apart.
                foreach (JToken cobj in token["topGallery"] as JArray)
                {
                    string url = string.Empty;
                    if (cobj.HasValues)
                    {
                        url = JsonExt.GetValue<string>(cobj, "url");
                    }
                    else
                    {
                        url = cobj.Value<string>();
                    }

                    item.GalleryUrls.AddCheck(url);
                }

                foreach (JToken cobj in token["detailGallery"] as JArray)
                {
                    string url = cobj["url"].Value<string>();
                    item.DetailUrls.AddCheck(url);
                }

                // SKUs are deduplicated by skuID. Each spec key and value is looked up on the item
                // and its model and created only when absent, so two SKUs of the same colour hook
                // the same SkuOption.
                foreach (JToken cobj in token["skus"] as JArray)
                {
                    string skuId = cobj["skuID"].Value<string>();

                    if (!item.HasSkuProduct(skuId))
                    {
                        SkuProduct product = new SkuProduct();
                        product.ID = skuId;
                        // isOnsale is an integer flag; any positive value marks the SKU on sale.
                        product.OnSaleStatus = cobj["isOnsale"].Value<int>() > 0;
                        product.ImageUrl = cobj["thumbUrl"].Value<string>();
                        product.SetPrice(cobj["groupPrice"].Value<float>());
                        product.SetStock(cobj["quantity"].Value<int>());

                        item.AddSkuProduct(product);

                        foreach (JObject c_specs in cobj["specs"] as JArray)
                        {
                            string k = c_specs["spec_key"].Value<string>();
                            string v = c_specs["spec_value"].Value<string>();

                            SkuModel model = item.GetSkuModel(k);
                            if (model == null)
                            {
                                model = new SkuModel();
                                model.ID = k;
                                model.Name = k;
                                item.AddSkuModel(model);
                            }

                            SkuOption option = model.GetOption(v);
                            if (option == null)
                            {
                                option = new SkuOption();
                                option.ID = v;
                                option.Name = v;
                                model.AddOption(option);
                            }
                            product.HookedOptions.Add(option);
                        }
                    }
                }

                //有时标题异常, 需根据标题 重新设置预售状态
                //预售时间
                var timeReg = new Regex("【(?<year>[0-9]+)年(?<month>[0-9]+)月(?<day>[0-9]+)日发完】");
                //预售时间
                var timeReg2 = new Regex("【(?<month>[0-9]+)月(?<day>[0-9]+)日发完】");
                // The form with a year is tried first. The month-day form cannot match it, because
                // it needs digits followed by 月 directly after 【. The matched text is removed from
                // the title, and its day becomes PreSaleStamp through ToDayCeiling and
                // ToTimeStamp_S. An impossible date such as month 13 makes the DateTime
                // constructor throw, which fails the whole parse.
                if (timeReg.Match(item.Title).Success)
                {
                    var match = timeReg.Match(item.Title);
                    var year = Convert.ToInt32(match.Groups["year"].Value);
                    var month = Convert.ToInt32(match.Groups["month"].Value);
                    var day = Convert.ToInt32(match.Groups["day"].Value);
                    var date = new DateTime(year, month, day);
                    item.PreSaleStamp = TimeTool.ToTimeStamp_S(TimeTool.ToDayCeiling(date));
                    item.Title = timeReg.Replace(item.Title, string.Empty);
                }
                //预售时间
                else if (timeReg2.Match(item.Title).Success)
                {
                    var match = timeReg2.Match(item.Title);
                    var year = DateTime.Now.Year;
                    var month = Convert.ToInt32(match.Groups["month"].Value);
                    var day = Convert.ToInt32(match.Groups["day"].Value);
                    var date = new DateTime(year, month, day);
                    // Without a year the current one is assumed, and a day already past moves to
                    // next year. For example, in the tenth month a title naming month 3 yields
                    // month 3 of the following year.
                    if (date < DateTime.Today)
                    {
                        date = date.AddYears(1);
                    }
                    item.PreSaleStamp = TimeTool.ToTimeStamp_S(TimeTool.ToDayCeiling(date));
                    item.Title = timeReg2.Replace(item.Title, string.Empty);
                }

                JToken mall = initDataObj["mall"];
                //店铺名称
                var mallName = JsonExt.GetValue<string>(mall, "mallName");
                //店铺Id
                var mallId = JsonExt.GetValue<string>(mall, "mallID");
                //店铺总数
                int mallTotal = JsonExt.GetValue<int>(mall, "goodsNum");
                //店铺销量
                var mallSold = JsonExt.GetValue<string>(mall, "salesTip");
                item.MallName = mallName;
                item.MallID = mallId;
                item.MallItemCount = mallTotal;
                item.MallSoldTotal = StringTool.ExtractSold(mallSold);

                // FormatAfterAnalyze runs only on items that were fully parsed.
                item.FormatAfterAnalyze();
                return item;
            }
            catch (Exception e)
            {
                GLogger.Exception(e.ToString());
                return "商品分析: 解析失败";
            }
        }

        public static TRetInfo<PlatItem> ParseVip6(string content)
        {
            try
            {
                PlatItem item = new PlatItem(EPlat.PinDD);
                item.BasicContent = content;
                item.BasicParser = ParseVip6;

                // Vip6 content is plain JSON rather than a page, and every field is read from its
                // data object using snake_case keys.
                JToken g_data = JObject.Parse(content)["data"];

                //商品Id
                item.ID = JsonExt.GetValue<string>(g_data, "goods_id");

                //商品标题
                item.Title = JsonExt.GetValue<string>(g_data, "title");

                //商品描述
                item.Description = JsonExt.GetValue<string>(g_data, "desc");

                //商品销量
                item.SoldTotal = JsonExt.GetValue<int>(g_data, "sold_total");

                //商品叶子类目
                string cateId = g_data["cate_id"].Value<string>();

                // cate_id is used directly, with none of ParseWeb's catID4 to catID3 fallback.
                item.SetCate(PinDDCateTree.Instance, cateId);

                foreach (JToken cobj in JsonExt.GetChild(g_data, "properties"))
                {
                    var propList = new List<string>();
                    foreach (JToken ccobj in cobj["values"])
                    {
                        propList.Add(ccobj.Value<string>());
                    }
                    string name = cobj["key"].Value<string>();
                    string value = string.Join("#", propList.ToArray());
                    item.SetAttr(name, value);
                }

                item.ThumbUrl = JsonExt.GetValue<string>(g_data, "thumb");

                foreach (JToken cobj in JsonExt.GetChild(g_data, "main_figures"))
                {
                    string url = cobj.Value<string>();
                    item.GalleryUrls.AddCheck(url);
                }

                // The key is read exactly as spelled, detail_figuers.
                foreach (JToken cobj in JsonExt.GetChild(g_data, "detail_figuers"))
                {
                    string url = cobj.Value<string>();
                    item.DetailUrls.AddCheck(url);
                }

                foreach (JToken cobj in JsonExt.GetChild(g_data, "sku_products"))
                {
                    string skuId = cobj["id"].Value<string>();

                    if (!item.HasSkuProduct(skuId))
                    {
                        SkuProduct product = new SkuProduct();
                        product.ID = skuId;
                        // is_sale is an integer flag; any positive value marks the SKU on sale.
                        product.OnSaleStatus = cobj["is_sale"].Value<int>() > 0;
                        product.ImageUrl = cobj["sku_url"].Value<string>();
                        product.SetPrice(cobj["group_price"].Value<float>());
                        product.SetStock(cobj["quantity"].Value<int>());

                        item.AddSkuProduct(product);

                        // Each spec holds its name in pname and its value under values.vname.
                        // Models and options are reused or created as in ParseWeb.
                        foreach (JObject specs in JsonExt.GetChild(cobj, "specs"))
                        {
                            string k = specs["pname"].Value<string>();
                            string v = specs["values"]["vname"].Value<string>();

                            SkuModel model = item.GetSkuModel(k);
                            if (model == null)
                            {
                                model = new SkuModel();
                                model.ID = k;
                                model.Name = k;
                                item.AddSkuModel(model);
                            }

                            SkuOption option = model.GetOption(v);
                            if (option == null)
                            {
                                option = new SkuOption();
                                option.ID = v;
                                option.Name = v;
                                model.AddOption(option);
                            }
                            product.HookedOptions.Add(option);
                        }
                    }
                }

                item.FormatAfterAnalyze();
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
