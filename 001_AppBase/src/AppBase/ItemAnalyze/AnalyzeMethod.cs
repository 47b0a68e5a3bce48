using System.Net;
using System.Threading.Tasks;
using AppBase.CefExt;
using AppBase.Common;
using AppBase.PlatUserDef;
using Base;
using Base.Http;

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
        protected virtual LightHttp CreateHttp(string url)
        {
            return new LightHttp(url);
        }

        /// <summary>
        /// 获取页面, 成功时Message为页面内容
        /// </summary>
        public virtual async Task<TResult> FetchPage(string url, bool mobile = false)
        {
            LightHttp http = CreateHttp(url);
            if (http == null)
            {
                return TResult.Error("商品分析: 没有可用的买手号");
            }
            if (mobile)
            {
                http.SetUserAgent(LightHttp.UserAgent_Mobile);
            }
            string content = await http.DoGet();
            if (http.StatusCode != HttpStatusCode.OK)
            {
                return TResult.Error(string.Format("商品分析: 获取页面失败 {0} {1}", http.StatusCode, http.ErrorMessage));
            }
            return TResult.Succeed(content);
        }

        /// <summary>
        /// 打开页面的浏览器(手动过验证)
        /// </summary>
        public virtual CefBrowser CreateBrowser(string url)
        {
            return new CefBrowser(url);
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

        public PlatUser User => PlatUserExt.GetMgr(Plat)?.CurrentUser;

        protected override LightHttp CreateHttp(string url)
        {
            return User?.CreateHttp(url);
        }

        public override CefBrowser CreateBrowser(string url)
        {
            return PlatUserExt.GetMgr(Plat).CreateBrowser(url);
        }
    }
}
