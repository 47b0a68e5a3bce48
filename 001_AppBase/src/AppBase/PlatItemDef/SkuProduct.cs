/*
 * One sellable combination of options with its own price, stock and image; the comma-joined names
 * of its hooked options form its option path.
 */
using AppBase.Common;
using AppBase.ImageExt;
using System.Collections.Generic;

namespace AppBase.PlatItemDef
{
    public class SkuProduct
    {
        public string ID;
        public bool OnSaleStatus { private get; set; } = true;
        public string ImageUrl;
        public ItemImage Image;
        public string OuterID = string.Empty;
        public float Price { get; private set; }
        public int Stock { get; private set; }
        public bool IsOnSale { get { return OnSaleStatus && Stock > 0; } }
        public List<SkuOption> HookedOptions = new List<SkuOption>();
        public string OptionPath
        {
            get { return SkuOption.GetOptPath(HookedOptions); }
        }
        /// <summary>
        /// The float overload treats the value as yuan and the int overload as fen, so an integer
        /// literal such as 0 selects the fen one.
        /// </summary>
        public void SetPrice(float yuan)
        { Price = PriceTool.FmYuan(yuan); }
        public void SetPrice(int fen)
        { Price = PriceTool.ToYuan(fen); }
        public void SetStock(int stock)
        { if (stock < 0) { stock = 0; } Stock = stock; }
        /// <summary>
        /// Compares option paths through CmpPath, not references; it overloads rather than
        /// overrides object.Equals.
        /// </summary>
        public bool Equals(SkuProduct sku)
        { return SkuOption.CmpPath(OptionPath, sku.OptionPath); }
        public override string ToString()
        { return string.Format("{0}, {1}, {2}", OptionPath, Price, Stock); }
    }
}
