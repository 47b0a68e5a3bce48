/*
 * One value of a SKU model, with an image, a rejection flag and a back-reference to its model; the
 * static helpers build and compare comma-joined option paths that identify SKU products.
 */
using AppBase.ImageExt;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AppBase.PlatItemDef
{
    public class SkuOption
    {
        public bool IsRejected;
        public string ID;
        public string Name;
        public string ImageUrl;
        public ItemImage Image;
        public SkuModel HookedModel;
        public override string ToString()
        { return Name; }

        public static string GetOptPath(List<SkuOption> opt_combine)
        {
            List<string> names = new List<string>();
            opt_combine.ForEach(o => names.Add(o.Name));
            return String.Join(",", names.ToArray());
        }
        /// <summary>
        /// Order-insensitive match: both paths are split on commas, sorted, rejoined, stripped of
        /// non-word characters and lowercased, so "XL,Red" and "Red,XL" both become "redxl".
        /// </summary>
        public static bool CmpPath(string option_path_1, string option_path_2)
        {
            var a = option_path_1.Split(',').ToList(); a.Sort();
            var b = option_path_2.Split(',').ToList(); b.Sort();
            option_path_1 = string.Join(",", a.ToArray());
            option_path_2 = string.Join(",", b.ToArray());
            option_path_1 = System.Text.RegularExpressions.Regex.Replace(option_path_1, @"[^\w]", "").ToLower();
            option_path_2 = System.Text.RegularExpressions.Regex.Replace(option_path_2, @"[^\w]", "").ToLower();
            return option_path_1 == option_path_2;
        }
    }
}
