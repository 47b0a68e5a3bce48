using System.Threading.Tasks;
using AppBase.Common;
using AppBase.PlatItemDef;
using Base;
using Newtonsoft.Json.Linq;

namespace AppBase.ItemAnalyze
{
    /// <summary>
    /// 拼多多商品页面分析
    /// </summary>
    public class AnalyzeTask_PinDD_Web : AnalyzeTask_Base
    {
        protected override async Task<TRetInfo<PlatItem>> Analyze()
        {
            TResult page = await FetchPage(PlatTool.ItemToLink(EPlat.PinDD, TargetItemId), ItemParserPinDD.IsPunishWeb, true);
            if (!page)
            {
                return page.Message;
            }
            Progress("商品分析: 解析页面");
            return ItemParserPinDD.ParseWeb(page.Message);
        }
    }

    /// <summary>
    /// 拼多多商品VIP数据服务分析
    /// </summary>
    public class AnalyzeTask_PinDD_Vip6 : AnalyzeTask_Base
    {
        protected override async Task<TRetInfo<PlatItem>> Analyze()
        {
            string url = string.Format("{0}?key={1}&goods_id={2}", Define.vip_url_six, Define.vip_key_six, TargetItemId);
            TResult page = await FetchPage(url, null);
            if (!page)
            {
                return page.Message;
            }
            JObject j_ret = JObject.Parse(page.Message);
            if (j_ret["data"] == null)
            {
                return "商品分析: " + j_ret.GetValue<string>("msg");
            }
            Progress("商品分析: 解析数据");
            return ItemParserPinDD.ParseVip6(page.Message);
        }
    }
}
