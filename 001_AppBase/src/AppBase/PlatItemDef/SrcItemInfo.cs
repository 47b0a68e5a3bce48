using AppBase.Common;

namespace AppBase.PlatItemDef
{
    public class SrcItemInfo
    {
        public EPlat Plat { get; private set; }
        public string ID { get; private set; }

        /// <summary>转链接</summary>
        public string ProfitUrl = string.Empty;
        /// <summary>转优惠券链接</summary>
        public string CouponUrl = string.Empty;
        /// <summary>转自定义链接</summary>
        public string CustomUrl = string.Empty;
        /// <summary>备注</summary>
        public string Remarks = string.Empty;
        /// <summary>更新时间戳，用于更新优惠券信息</summary>
        public ulong ProfitStamp = 0;

        public SrcItemInfo()
        {

        }

        public SrcItemInfo(EPlat plat, string id)
        {
            Plat = plat;
            ID = id;
        }

        public string Link
        {
            get
            {
                return PlatTool.ItemToLink(Plat, ID, false);
            }
        }

        public bool IsLegal
        {
            get
            {
                return Plat != EPlat.Unknown && !string.IsNullOrEmpty(ID);
            }
        }

        public string SimpleDisplay
        {
            get
            {
                return PlatTool.ECPlatToBrief(Plat) + "-" + ID;
            }
        }

        public string ComplexDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(Remarks))
                {
                    return SimpleDisplay;
                }
                return PlatTool.ECPlatToBrief(Plat) + "-" + ID + " [" + Remarks + "]";
            }
        }

        /// <summary>判断是否是同一个商品</summary>
        public override bool Equals(object o)
        {
            if (!(o is SrcItemInfo))
            {
                return false;
            }
            SrcItemInfo v = (SrcItemInfo)o;
            return v.Plat == Plat && v.ID == ID;
        }

        public override int GetHashCode()
        {
            return Plat.GetHashCode() ^ (ID ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return ComplexDisplay;
        }

        public void Clean()
        {
            Plat = EPlat.Unknown;
            ID = string.Empty;
        }
    }
}
