/*
 * Holds one platform item: text, sales counters, images, category, attributes, SKU models with
 * their options, and SKU products that each combine options from the models. Options and SKUs
 * reference each other in memory. Most cleanup methods mark options as rejected, then call
 * RefreshRejectedSkuOption to drop the SKUs that use them and prune the models. FormatAfterAnalyze
 * is the normalisation pass over the SKU data. MinPrice, MaxPrice and TotalStock are cached and
 * only change when CalcMinMaxPrice and CalcTotalStock run. A list of source items with a current
 * index records where the item came from.
 */
using AppBase.Common;
using AppBase.ImageExt;
using AppBase.PlatCateDef;
using Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppBase.PlatItemDef
{
    public class PlatItem
    {
        public string ID;
        public string Title = string.Empty;
        public string Description = string.Empty;
        public ulong CreateStamp;
        public long PreSaleStamp;
        public int SoldTotal;
        public int Sold30;
        public bool HasConsign;
        public int DeliveryTime;
        public string ThumbUrl;
        public ItemImage Thumb;
        public int GroupCount;
        public int BuyLimit;
        public int OrderLimit;
        public bool IsRefundInWeek;
        public bool IsPunishTen;
        public bool IsFruitClaim;
        public float Score;
        public int VisitCount;
        public int ViewCount;
        public string SaleStatus;
        public string CommitId;
        public string MallID, MallName;

        public int MallItemCount, MallSoldTotal;
        public string GroupingId, GroupingOrderId;

        /// <summary>
        /// Raw content is kept together with the parsers so Reparse can rebuild an item from it
        /// later.
        /// </summary>
        public string BasicContent, DetailContent;
        public BAction<TRetInfo<PlatItem>, string> BasicParser;
        public BAction<TRetInfo<PlatItem>, string, PlatItem> DetailParser;

        public PlatItem(EPlat plat)
        { Plat = plat; }
        public EPlat Plat { get; private set; }
        public float Postage { get; private set; }
        /// <summary>
        /// Write-only from outside; IsOnSale combines it with TotalStock.
        /// </summary>
        public bool OnSaleStatus { private get; set; } = true;
        public string LeafCateId { get; private set; } = string.Empty;
        public PlatCate LeafCate { get; private set; }
        public List<string> GalleryUrls = new List<string>();
        public List<string> DetailUrls = new List<string>();
        public List<ItemImage> Gallerys = new List<ItemImage>();
        public List<ItemImage> Details = new List<ItemImage>();
        public string Outer_SN = string.Empty;
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public List<SkuModel> SkuModels = new List<SkuModel>();
        public List<SkuProduct> SkuProducts = new List<SkuProduct>();

        /// <summary>
        /// Builds a new item rather than changing this one. It returns null without basic content
        /// or a basic parser. If detail content or the detail parser is missing, it returns the
        /// basic parser's result. Otherwise it returns that result after passing it to the detail
        /// parser.
        /// </summary>
        public PlatItem Reparse()
        {
            if (string.IsNullOrEmpty(BasicContent) || BasicParser == null)
            { return null; }
            var new_item = BasicParser(BasicContent).Result;
            if (string.IsNullOrEmpty(DetailContent) || DetailParser == null)
            { return new_item; }
            DetailParser(DetailContent, new_item);
            return new_item;
        }



        public string Link
        { get { return PlatTool.ItemToLink(Plat, ID, false); } }
        /// <summary>
        /// Any positive presale stamp counts as presale; zero or negative does not.
        /// </summary>
        public bool IsPreSale
        { get { return PreSaleStamp > 0; } }
        /// <summary>
        /// True only for an item with no models and exactly one product.
        /// </summary>
        public bool IsZeroSku
        { get { return SkuModels.Count == 0 && SkuProducts.Count == 1; } }
        /// <summary>
        /// Uses the cached TotalStock, so it reflects stock as of the last CalcTotalStock call.
        /// </summary>
        public bool IsOnSale
        { get { return OnSaleStatus && TotalStock > 0; } }
        public int OnSaleSkuCount
        {
            get { return SkuProducts.Count(o => o.IsOnSale); }
        }
        public override string ToString()
        { return PlatTool.ItemToBrief(Plat, ID) + "," + Title; }
        public void SetPostage(float postage)
        {
            // Negative postage is clamped to 0.
            if (postage < 0) { postage = 0; }
            Postage = postage;
        }
        public void SetAttr(string key, string value)
        { Attributes[key] = value; }
        /// <summary>
        /// A missing key yields an empty string instead of an exception.
        /// </summary>
        public string GetAttr(string key)
        {
            if (!Attributes.ContainsKey(key))
            { return string.Empty; }
            return Attributes[key];
        }
        /// <summary>
        /// LeafCateId keeps the given id whatever the tree lookup returns.
        /// </summary>
        public void SetCate(PlatCateTree tree, string leafId)
        {
            LeafCateId = leafId;
            LeafCate = tree.GetCate(leafId);
        }
        public void SetCate(PlatCate cate)
        {
            // A null category leaves the current one unchanged.
            if (cate == null) { return; }
            LeafCate = cate; LeafCateId = cate.Id;
        }
        /// <summary>
        /// Only URLs become images here; Thumb is not touched. Gallery and detail images are
        /// appended through AddCheck, while SKU and option images are overwritten.
        /// </summary>
        public void CreateAllImages(ItemImagePool imagePool)
        {
            GalleryUrls.ForEach(u => Gallerys.AddCheck(imagePool.Create(u)));
            DetailUrls.ForEach(u => Details.AddCheck(imagePool.Create(u)));
            SkuProducts.ForEach(sku => sku.Image = imagePool.Create(sku.ImageUrl));
            SkuModels.ForEach(m => m.Options.ForEach(o => o.Image = imagePool.Create(o.ImageUrl)));
        }
        /// <summary>
        /// Collects the thumb and every gallery, detail, SKU and option image, removes nulls, then
        /// passes the list through UnDuplicate; ReleaseImage releases exactly this list.
        /// </summary>
        public List<ItemImage> GetAllImages()
        {
            List<ItemImage> images = new List<ItemImage>();
            images.Add(Thumb);
            Gallerys.ForEach(i => images.Add(i));
            Details.ForEach(i => images.Add(i));
            SkuProducts.ForEach(s => images.Add(s.Image));
            SkuModels.ForEach(s => s.Options.ForEach(o => images.Add(o.Image)));
            images.RemoveAll(i => i == null);
            images.UnDuplicate();
            return images;
        }


        /// <summary>
        /// Order matters. Duplicate options go first so no placeholders are made for them. Then
        /// missing combinations are filled, images are moved between SKUs and options, and prices
        /// are computed before the placeholders are repriced.
        /// </summary>
        public void FormatAfterAnalyze()
        {
            this.RejectRepeatedOption();
            this.FullArrangeOptions();
            this.FillSkuImageToOption();
            this.FillOptionImageToSku();
            this.CalcMinMaxPrice();
            // CalcMinMaxPrice ignores zero prices, so zero-priced SKUs, including
            // FullArrangeOptions placeholders, get MinPrice, zero stock and off-sale here.
            // MinPrice is a float, so the yuan overload of SetPrice runs.
            foreach (var sku in SkuProducts)
            {
                if (sku.Price <= 0)
                {
                    sku.OnSaleStatus = false;
                    sku.SetStock(0);
                    sku.SetPrice(MinPrice);
                }
            }
            // Runs last so the zeroed stocks are counted.
            this.CalcTotalStock();
        }
        public void ReleaseImage()
        { this.GetAllImages().ForEach(i => i.Release()); }
        public float MinPrice
        { get; private set; }
        public float MaxPrice
        { get; private set; }
        public int TotalStock
        { get; private set; }
        /// <summary>
        /// Starts from int extremes and skips zero prices, plus off-sale SKUs when onlyOnSale is
        /// set. For prices 0, 12.5 and 9.9 the result is Min 9.9 and Max 12.5.
        /// </summary>
        public void CalcMinMaxPrice(bool onlyOnSale = false)
        {
            MinPrice = int.MaxValue;
            MaxPrice = int.MinValue;
            foreach (var sku in SkuProducts)
            {
                if (sku.Price == 0)
                {
                    continue;
                }
                if (onlyOnSale && !sku.IsOnSale)
                { continue; }
                if (MinPrice > sku.Price)
                { MinPrice = sku.Price; }
                if (MaxPrice < sku.Price)
                { MaxPrice = sku.Price; }
            }
            // Nothing qualified, so Min is still above Max; both become 0.
            if (MinPrice > MaxPrice)
            { MinPrice = MaxPrice = 0; }
        }
        public void CalcTotalStock()
        {
            TotalStock = 0;
            SkuProducts.ForEach(o => TotalStock += o.Stock);
        }
        public SkuModel GetSkuModel(string id)
        { return SkuModels.Find(o => o.ID == id); }
        public bool HasSkuModel(string id)
        { return GetSkuModel(id) != null; }
        public void AddSkuModel(SkuModel model)
        { SkuModels.Add(model); }

        public SkuProduct GetSkuProduct(string id)
        { return SkuProducts.Find(o => o.ID == id); }
        /// <summary>
        /// Matches through CmpPath, so option order, case and non-word characters in the path do
        /// not matter.
        /// </summary>
        public SkuProduct GetSkuProductByOptionPath(string opt_path)
        { return SkuProducts.Find(o => SkuOption.CmpPath(opt_path, o.OptionPath)); }
        public bool HasSkuProduct(string id)
        { return GetSkuProduct(id) != null; }
        public void AddSkuProduct(SkuProduct sku)
        { SkuProducts.Add(sku); }
        /// <summary>
        /// The expected SKU count is the product of option counts per model; if the product list
        /// already has that many entries, nothing is added.
        /// </summary>
        public void FullArrangeOptions()//从options尝试生成sku
        {
            int total_count = 1;
            foreach (var model in this.SkuModels)
            { total_count *= model.Options.Count; }
            if (this.SkuProducts.Count == total_count) { return; }
            GLogger.Info("商品: {0} 遗漏 {1} 个SKU", ID, total_count - SkuProducts.Count);

            HashSet<List<SkuOption>> option_paths = new HashSet<List<SkuOption>>();
            // Each index is decoded as a mixed-radix number with one digit per model. With models
            // of 2 and 3 options, i = 4 gives 4 % 2 = 0 for the first, then 2 % 3 = 2 for the
            // second, so options [0] and [2].
            for (int i = 0; i < total_count; i++)
            {
                int path_idx = i;
                var option_path = new List<SkuOption>();
                for (int j = 0; j < this.SkuModels.Count; j++)
                {
                    var options = this.SkuModels[j].Options;
                    int opt_idx = path_idx % options.Count;
                    option_path.Add(this.SkuModels[j].Options[opt_idx]);
                    path_idx /= options.Count;
                }
                option_paths.Add(option_path);
            }
            foreach (var opt_path in option_paths)
            {
                var opt_key = SkuOption.GetOptPath(opt_path);
                var sku = this.GetSkuProductByOptionPath(opt_key);
                // A combination without a matching SKU gets a placeholder: the integer 0 selects
                // the fen overload, stock is 0, it is off-sale, and it is hooked to the generated
                // options.
                if (sku == null)
                {
                    sku = new SkuProduct();
                    sku.ID = "fill_sku_" + IDCreator.NextID;
                    sku.SetPrice(0);
                    sku.SetStock(0);
                    sku.OnSaleStatus = false;
                    sku.HookedOptions = opt_path;
                    this.SkuProducts.Add(sku);
                }
            }
        }
        /// <summary>
        /// Sorts options of each model and of each SKU by name with string.Compare; product option
        /// paths change accordingly.
        /// </summary>
        public void SortSkuOptions()
        {
            this.SkuModels.ForEach(m => m.Options.Sort((a, b) => string.Compare(a.Name, b.Name)));
            this.SkuProducts.ForEach(s => s.HookedOptions.Sort((a, b) => string.Compare(a.Name, b.Name)));
        }
        /// <summary>
        /// Only flags SKUs below minPrice as off-sale; their price and stock stay.
        /// </summary>
        public void OffSaleCheapSku(float minPrice)
        {
            int count = 0;
            foreach (var sku in this.SkuProducts)
            {
                if (sku.Price < minPrice)
                {
                    count++;
                    sku.OnSaleStatus = false;
                }
            }
            GLogger.Info(string.Format("禁售{0}个低于{1}的sku", count, minPrice));
        }
        /// <summary>
        /// Every SKU at the maximum price is repriced to the minimum, emptied and taken off-sale;
        /// when all priced SKUs share one price, all of them match.
        /// </summary>
        public void OffSaleMaxPriceSku()
        {
            this.CalcMinMaxPrice();
            int count = 0;
            foreach (var sku in this.SkuProducts)
            {
                if (sku.Price == MaxPrice)
                {
                    count++;
                    sku.SetPrice(MinPrice);
                    sku.SetStock(0);
                    sku.OnSaleStatus = false;
                }
            }
            GLogger.Info(string.Format("禁售{0}个最大价{1}的sku", count, MaxPrice));
        }
        public void FillSkuImageToOption() //将sku的图片给option
        {
            if (this.SkuModels.Count == 0) { return; }
            // Picks the model that keeps SKU images. It starts with the model with the most
            // options, is overridden by the first model whose name contains the literal text, and
            // is overridden again by the first model with any option image.
            var sm_by_count = this.SkuModels.ToList();
            sm_by_count.Sort((p1, p2) => p2.Options.Count - p1.Options.Count);
            var model = sm_by_count[0];
            int color_idx = this.SkuModels.FindIndex(m => m.Name.Contains("颜色"));
            if (color_idx >= 0)
            { model = this.SkuModels[color_idx]; }
            foreach (var sku_model in this.SkuModels)
            {
                var has_img = sku_model.Options.Find(o => o.Image != null);
                if (has_img != null)
                {
                    model = sku_model;
                    break;
                }
            }
            // For SKUs with an image, options of other models lose their image and options of the
            // chosen model without one take the SKU's image.
            foreach (var sku in this.SkuProducts)
            {
                if (sku.Image != null)
                {
                    foreach (var opt in sku.HookedOptions)
                    {
                        if (opt.HookedModel != model)
                        { opt.Image = null; }
                        else if (opt.Image == null)
                        { opt.Image = sku.Image; }
                    }
                }
            }
        }
        /// <summary>
        /// A SKU without an image takes the image of its last hooked option that has one, since the
        /// loop does not stop early.
        /// </summary>
        public void FillOptionImageToSku() //将option的图片给sku
        {
            foreach (var sku in this.SkuProducts)
            {
                if (sku.Image == null)
                {
                    foreach (var opt in sku.HookedOptions)
                    {
                        if (opt.Image != null)
                        { sku.Image = opt.Image; }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces two models with their cross product. Nothing happens unless both are in
        /// SkuModels.
        /// </summary>
        public void MergeModel(SkuModel from, SkuModel to, string nameFormat = "{0},{1}")
        {
            if (!this.SkuModels.Contains(from) || !this.SkuModels.Contains(to)) { return; }
            SkuModel target = new SkuModel();
            target.ID = "merged_model_" + IDCreator.NextID;
            target.Name = to.Name;
            foreach (var option in from.Options)
            {
                foreach (var opt_2 in to.Options)
                {
                    var merged = new SkuOption();
                    merged.ID = "merged_option_" + IDCreator.NextID;
                    // The to option is {0} and the from option is {1}, so "Red" and "S" give
                    // "Red,S". A format without "{0}", or a null one, is used as a separator
                    // between the two names.
                    merged.Name = nameFormat != null && nameFormat.Contains("{0}") ? string.Format(nameFormat, opt_2.Name, option.Name) : opt_2.Name + nameFormat + option.Name;
                    merged.Image = opt_2.Image != null ? opt_2.Image : option.Image;
                    target.AddOption(merged);
                    // SKUs hooked to both source options are rehooked to the merged option; other
                    // SKUs keep their old options.
                    foreach (var sku in this.SkuProducts)
                    {
                        if (sku.HookedOptions.Contains(option) && sku.HookedOptions.Contains(opt_2))
                        {
                            sku.HookedOptions.Remove(option);
                            sku.HookedOptions.Remove(opt_2);
                            sku.HookedOptions.Add(merged);
                        }
                    }
                }
            }
            // The merged model keeps to's name and is appended at the end.
            this.SkuModels.Remove(from);
            this.SkuModels.Remove(to);
            this.SkuModels.Add(target);
        }
        /// <summary>
        /// Repeatedly merges the last two models after sorting names that contain a comma to the
        /// front. Models without a comma, not yet merged by the default format, are therefore
        /// merged first. It stops once at most modelCount remain.
        /// </summary>
        public void MergeModelUntil(int modelCount, string nameFormat = "{0},{1}")
        {
            Comparison<SkuModel> compare_name = (x, y) =>
            {
                if (x.Name.Contains(",") == y.Name.Contains(",")) { return 0; }
                if (x.Name.Contains(",")) { return -1; }
                if (y.Name.Contains(",")) { return 1; }
                return 0;
            };
            while (this.SkuModels.Count > modelCount)
            {
                var sm_by_name = this.SkuModels.ToList();
                sm_by_name.Sort(compare_name);
                var model = sm_by_name[sm_by_name.Count - 1];
                var another_model = sm_by_name[sm_by_name.Count - 2];
                this.MergeModel(model, another_model, nameFormat);
            }
        }
        /// <summary>
        /// Removes every SKU hooked to any rejected option, then the rejected options, then models
        /// left with no options. The rejection flags stay on the option objects.
        /// </summary>
        void RefreshRejectedSkuOption()
        {
            // Both loops run backwards so RemoveAt does not shift unvisited entries.
            for (int i = this.SkuProducts.Count - 1; i >= 0; i--)
            {
                foreach (var sku_opt in this.SkuProducts[i].HookedOptions)
                {
                    if (sku_opt.IsRejected)
                    {
                        this.SkuProducts.RemoveAt(i);
                        break;
                    }
                }
            }
            for (int i = this.SkuModels.Count - 1; i >= 0; i--)
            {
                var model = this.SkuModels[i];
                var opt = model.Options;
                for (int j = opt.Count - 1; j >= 0; j--)
                {
                    if (opt[j].IsRejected)
                    { opt.RemoveAt(j); }
                }
                if (opt.Count == 0)
                {
                    this.SkuModels.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Within a model, the first option with a given name is kept and later ones are rejected;
        /// models with one option or none are skipped.
        /// </summary>
        public void RejectRepeatedOption()
        {
            foreach (var model in this.SkuModels)
            {
                if (model.Options.Count <= 1) { continue; }
                HashSet<string> names = new HashSet<string>();
                foreach (var opt in model.Options)
                {
                    if (!names.Add(opt.Name))
                    { opt.IsRejected = true; }
                }
            }
            this.RefreshRejectedSkuOption();
        }
        /// <summary>
        /// Acts only when there are more than modelCount models and more than one.
        /// </summary>
        public void RejectModelWithOneOption(int modelCount = 2)
        {
            if (this.SkuModels.Count <= modelCount) { return; }
            if (this.SkuModels.Count <= 1) { return; }
            foreach (var model in this.SkuModels)
            {
                if (model.Options.Count <= 1)
                {
                    model.Options[0].IsRejected = true;
                    // The option is unhooked from SKUs before the refresh, so those SKUs survive
                    // while the emptied model is dropped.
                    this.SkuProducts.ForEach(s => s.HookedOptions.Remove(model.Options[0]));
                }
            }
            this.RefreshRejectedSkuOption();
        }
        /// <summary>
        /// Length is measured with Utf8Length against maxLen.
        /// </summary>
        public void RejectOptionWithLongName(int maxLen)
        {
            foreach (var model in this.SkuModels)
            {
                foreach (var opt in model.Options)
                {
                    if (opt.Name.Utf8Length() > maxLen)
                    {
                        opt.IsRejected = true;
                    }
                }
            }
            this.RefreshRejectedSkuOption();
        }
        public void RejectOptionWithFilterWord(params string[] words)
        {
            // No words means nothing is rejected and no refresh happens.
            if (words.Length == 0) { return; }
            foreach (var model in this.SkuModels)
            {
                foreach (var opt in model.Options)
                {
                    if (opt.Name.ContainsWord(words))
                    {
                        opt.IsRejected = true;
                    }
                }
            }
            this.RefreshRejectedSkuOption();
        }
        /// <summary>
        /// Rejects one option at a time until at most count SKUs remain.
        /// </summary>
        public void RejectTooMuchOptions(int count)
        {
            if (this.SkuModels.Count == 0) { return; }
            //挑一个最多option的model
            var model = this.SkuModels[0];
            // Strict comparison keeps the earlier model on ties. With 3 colours and 4 sizes (12
            // SKUs), sizes lose their first option, leaving 9.
            this.SkuModels.ForEach(m => { if (model.Options.Count < m.Options.Count) { model = m; } });
            if (model.Options.Count == 0) { return; }
            var before = SkuProducts.Count;
            //剔除一个option
            model.Options[0].IsRejected = true;
            this.RefreshRejectedSkuOption();
            GLogger.Info(string.Format("剔除{0}个sku, 剩余{1}个", before - SkuProducts.Count, SkuProducts.Count));
            if (this.SkuProducts.Count <= count)
            { return; }
            this.RejectTooMuchOptions(count);
        }

        /// <summary>
        /// An index outside SourceList yields a placeholder with EPlat.Unknown and an empty ID.
        /// </summary>
        public SrcItemInfo SrcItem
        {
            get
            {
                if (SrcItemIndex < 0 || SrcItemIndex >= SourceList.Count)
                { return new SrcItemInfo(EPlat.Unknown, string.Empty); }
                return SourceList[SrcItemIndex];
            }
        }
        public string SourceID { get { return SrcItem.ID; } }
        public string SourceLink { get { return SrcItem.Link; } }
        public List<SrcItemInfo> SourceList { get; private set; } = new List<SrcItemInfo>();
        int SrcItemIndex;
        /// <summary>
        /// A null list is ignored. Otherwise the list is rebuilt from the legal entries only, and
        /// the current source goes back to the first one.
        /// </summary>
        public void SetSources(List<SrcItemInfo> list)
        {
            if (list == null) { return; }
            SourceList = new List<SrcItemInfo>();
            foreach (var src in list)
            { this.AddSource(src); }
            SrcItemIndex = 0;
        }
        /// <summary>
        /// An illegal source is refused. A legal one is appended and becomes the current source.
        /// </summary>
        public bool AddSource(SrcItemInfo srcInfo)
        {
            if (!srcInfo.IsLegal) { return false; }
            SourceList.Add(srcInfo);
            SetSrcItemIndex(SourceList.Count - 1);
            return true;
        }
        /// <summary>
        /// Clamps the index into the list's range.
        /// </summary>
        public void SetSrcItemIndex(int idx)
        {
            if (idx < 0) { idx = 0; }
            if (idx >= SourceList.Count) { idx = SourceList.Count - 1; }
            if (idx == SrcItemIndex) { return; }
            SrcItemIndex = idx;
        }
    }
}
