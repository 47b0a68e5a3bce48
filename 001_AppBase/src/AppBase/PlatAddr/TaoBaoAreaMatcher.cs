namespace AppBase.PlatAddr
{
    using System.Collections.Generic;
    using AppBase.Common;
    using Base;

    /// <summary>
    /// 淘宝四级地址匹配: 省/市/区/街道与淘宝行政区划(程序config目录下的taobao_area.csv)逐级模糊匹配
    /// </summary>
    public class TaoBaoAreaMatcher
    {
        public static TaoBaoAreaMatcher Instance { get; } = new TaoBaoAreaMatcher();

        private class Area
        {
            public string Id;
            public string Name;
            public List<Area> Children = new List<Area>();
        }

        private Area Root = new Area();

        private TaoBaoAreaMatcher()
        {
            var reader = new CsvFileReader(UtilFolder.Config + "/taobao_area.csv", true);
            var areas = new Dictionary<string, Area>();
            for (int i = 0; i < reader.RecordNumber; i++)
            {
                areas[reader.GetString(i, "id")] = new Area { Id = reader.GetString(i, "id"), Name = reader.GetString(i, "name") };
            }
            for (int i = 0; i < reader.RecordNumber; i++)
            {
                Area parent;
                if (!areas.TryGetValue(reader.GetString(i, "parent_id"), out parent))
                {
                    parent = Root;
                }
                parent.Children.Add(areas[reader.GetString(i, "id")]);
            }
        }

        private static Area Match(Area parent, string name)
        {
            return parent?.Children.Find(a => StringTool.IsPuzzyMatch(a.Name, name));
        }

        /// <summary>
        /// 匹配四级地名, 成功时填写区与街道的ID
        /// </summary>
        public TResult PuzzyMatch(ReceiverInfo info)
        {
            Area province = Match(Root, info.Province);
            Area city = Match(province, info.City);
            Area district = Match(city, info.District);
            Area street = Match(district, info.Street);
            if (street == null)
            {
                return TResult.Error(string.Format("地址不匹配: {0} {1} {2} {3}", info.Province, info.City, info.District, info.Street));
            }
            info.DistrictId = district.Id;
            info.StreetId = street.Id;
            return TResult.Succeed();
        }
    }
}
