using System;
using System.Threading.Tasks;
using AppBase.Common;

namespace AppBase.ItemAnalyze
{
    public enum EAnalyzeMethod_PinDD
    {
        Default,
        Buyer,
        Vip6,
    }

    public enum EAnalyzeMethod_TaoBao
    {
        Buyer,
    }

    public enum EAnalyzeMethod_1688
    {
        Default,
        Buyer,
    }

    /// <summary>
    /// 匿名获取页面
    /// </summary>
    public class AnalyzeMethodDefault
    {
        public virtual Task<string> FetchPage(string url)
        {
            throw new NotImplementedException("issue 3: PinDuoDuo item analysis");
        }
    }

    /// <summary>
    /// 通过平台当前买手号获取页面
    /// </summary>
    public class AnalyzeMethodBuyer : AnalyzeMethodDefault
    {
        public EPlat Plat { get; private set; }

        public AnalyzeMethodBuyer(EPlat plat)
        {
            Plat = plat;
        }
    }
}
