using System.Threading.Tasks;
using AppBase.Common;
using AppBase.PlatItemDef;
using Base;

namespace AppBase.ItemAnalyze
{
    /// <summary>
    /// 1688手机商品页面分析, NeedDetail时再取详情地址的内容
    /// </summary>
    public class AnalyzeTask_1688_H5 : AnalyzeTask_Base
    {
        protected override async Task<TRetInfo<PlatItem>> Analyze()
        {
            TResult page = await FetchPage(PlatTool.ItemToLink(EPlat.I688, TargetItemId, true), ItemParser1688.IsPunishH5, true);
            if (!page)
            {
                return page.Message;
            }
            Progress("商品分析: 解析页面");
            TRetInfo<PlatItem> ret = ItemParser1688.ParseH5(page.Message);
            if (!ret || !NeedDetail || string.IsNullOrEmpty(ret.Message))
            {
                return ret;
            }
            TResult detail = await FetchPage(ret.Message, null);
            if (!detail)
            {
                return detail.Message;
            }
            Progress("商品分析: 解析详情");
            return ItemParser1688.ParseH5Detail(detail.Message, ret.Result);
        }
    }
}
