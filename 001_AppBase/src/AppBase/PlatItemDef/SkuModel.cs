/*
 * A named SKU dimension holding its options. AddOption also sets each option's HookedModel, which
 * FillSkuImageToOption compares against, so options put straight into Options lack it.
 */
using System.Collections.Generic;

namespace AppBase.PlatItemDef
{
    public class SkuModel
    {
        public string ID;
        public string Name;
        public List<SkuOption> Options = new List<SkuOption>();
        public SkuOption GetOption(string id)
        {
            return this.Options.Find(o => o.ID == id);
        }
        public bool HasOption(string id)
        { return GetOption(id) != null; }
        public void AddOption(SkuOption option)
        {
            option.HookedModel = this;
            this.Options.Add(option);
        }
        public SkuOption FindOption(string name)
        {
            return Options.Find(o => o.Name == name);
        }
        public override string ToString()
        { return Name; }
    }
}
