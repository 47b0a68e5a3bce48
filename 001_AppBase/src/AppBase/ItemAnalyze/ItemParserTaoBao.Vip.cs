/*
 * Turns JSON product data into a PlatItem tagged EPlat.TaoBao, and adds detail images to an
 * existing item. ParseVip6 reads the data object for id, title, description, category, gallery,
 * attributes, SKU models with options, SKU products linked to those options, and postage. It then
 * calls FormatAfterAnalyze. ParseVip6Detail appends the URLs of a data array to DetailUrls. Both
 * store the raw content and their own method on the item, then return either the item or a failure
 * message after logging, each converted to TRetInfo<PlatItem>.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Base;
using AppBase.Common;
using AppBase.PlatItemDef;
using AppBase.PlatCateDef;

namespace AppBase.ItemAnalyze 
{
    /// <summary>
    /// 唯品会, 解析工具
    /// </summary>
    public static partial class ItemParserTaoBao 
    {
        /// <summary>
        /// 解析H5, 版本6
        /// </summary>
        /// <param name="content">HTML内容</param>
        public static TRetInfo<PlatItem> ParseVip6( string content )
        {
            try 
            {
                var item = new PlatItem(EPlat.TaoBao);
                item.BasicContent = content;
                item.BasicParser = ParseVip6;

                // The content must be JSON with a data member; a parse error goes to the catch.
                var dataObj = JObject.Parse( content )["data"];

                item.ID = dataObj.GetValue<string>("goods_id");
                item.Title = dataObj.GetValue<string>("title");
                item.Description = dataObj.GetValue<string>("desc");

                string cateString = dataObj.GetValue<string>("cate_id");
                // The category id is resolved against the shared TaoBaoCateTree instance.
                item.SetCate( TaoBaoCateTree.Instance, cateString );

                // 轮播图
                foreach( var img in dataObj.GetChild("main_figures") )
                {
                    var url = img.Value<string>();
                    item.GalleryUrls.AddCheck( url );
                }

                // 属性
                foreach( var props in dataObj.GetChild("properties") )
                {
                    var v = new List<string>();
                    foreach ( var val in props["values"] ) v.Add(val.Value<string>() );
                    var name = props["key"].Value<string>();
                    // Several values for one property are joined with #, e.g. values S and M give
                    // S#M.
                    var value = string.Join("#", v.ToArray());
                    item.SetAttr(name, value);
                }

                // sku模型
                foreach( var skuBigType in dataObj.GetChild("sku_big_types") )
                {
                    // Models are deduplicated by pid, and options by vid within a model, so a
                    // repeated id keeps its first entry.
                    var model_id = skuBigType["pid"].Value<string>();
                    var model_name = skuBigType["pname"].Value<string>();

                    // 创建规格
                    if( !item.HasSkuModel( model_id ) )
                    {
                        var skuModel = new SkuModel();
                        skuModel.ID = model_id;
                        skuModel.Name = model_name;

                        foreach ( var op in skuBigType["values"] )
                        {
                            string option_id = op["vid"].Value<string>();
                            string option_name = op["vname"].Value<string>();
                            if ( !skuModel.HasOption( option_id ) )
                            {
                                var skuOption = new SkuOption();
                                skuOption.ID = option_id;
                                skuOption.Name = option_name;
                                skuOption.ImageUrl = op.GetValue<string>("sku_url");
                                skuModel.AddOption( skuOption );
                            }
                        }
                        item.AddSkuModel( skuModel );
                    }
                }


                // sku组合
                foreach (var prod in dataObj.GetChild("sku_products"))
                {
                    var prod_id = prod["id"].Value<string>();
                    // Price is read as an integer and handed to SetPrice unchanged.
                    var prod_price = prod["price"].Value<int>();
                    var prod_quantity = prod["quantity"].Value<int>();

                    if (!item.HasSkuProduct( prod_id ))
                    {
                        var skuProd = new SkuProduct();
                        skuProd.SetPrice( prod_price );
                        skuProd.SetStock( prod_quantity );

                        // skus holds model:option pairs separated by semicolons. For example,
                        // 1:10;2:20 links option 10 of model 1 and option 20 of model 2. The
                        // lookups need the models added by the loop above, so this loop must run
                        // after it.
                        var prod_combins = prod["skus"].Value<string>().Split(';');
                        foreach(var combin in prod_combins)
                        {
                            var items = combin.Split(':');
                            var model_id = items[0];
                            var option_id = items[1];
                            var skuOption = item.GetSkuModel(model_id).GetOption(option_id);
                            skuProd.HookedOptions.Add(skuOption);
                        }
                        item.AddSkuProduct(skuProd);
                    }
                }

                string postage = dataObj.GetValue<string>("postage");
                // Keeps only the numeric part captured as money, e.g. a postage text containing
                // 8.5 gives 8.5 for SetPostage.
                postage = StringTool.RegexExtract( postage, "(?<money>[0-9\\.]+)" );
                item.SetPostage(StringTool.StringToFloat(postage));

                // Runs once every field is filled, as the last step before returning.
                item.FormatAfterAnalyze();
                return item;
            } catch( Exception ex )
            {
                GLogger.Exception( ex.ToString() );
                return "商品分析: 解析失败";
            }
        }
        /// <summary>
        /// 解析H5详情, 版本6
        /// </summary>
        /// <param name="content">HTML内容</param>
        /// <param name="item">商品对象</param>
        public static TRetInfo<PlatItem> ParseVip6Detail( string content, PlatItem item )
        {
            try 
            {
                item.DetailContent = content;
                item.DetailParser = ParseVip6Detail;

                // Each element of data is read as a URL string and passed to AddCheck.
                var dataObj = JObject.Parse( content ).GetChild("data");
                foreach (var pics in dataObj)
                {
                    var url = pics.Value<string>();
                    item.DetailUrls.AddCheck( url );
                }
                return item;
            } catch( Exception ex )
            {
                GLogger.Exception( ex.ToString() );
                return "商品分析: 解析失败";
            }
        }
    }
}
