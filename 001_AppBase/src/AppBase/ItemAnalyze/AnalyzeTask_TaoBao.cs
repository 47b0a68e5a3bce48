using System.Collections.Generic;
using System.Threading.Tasks;
using AppBase.CefExt;
using AppBase.Common;
using AppBase.PlatItemDef;
using AppBase.PlatUserDef;
using Base;

namespace AppBase.ItemAnalyze
{
    /// <summary>
    /// 淘宝H5详情接口(mtop.taobao.detail.getdetail)分析, NeedDetail时再取描述(mtop.taobao.detail.getdesc)
    /// </summary>
    public abstract class AnalyzeTask_TaoBao_Api : AnalyzeTask_Base
    {
        public static readonly string DetailApi = "https://h5api.m.taobao.com/h5/mtop.taobao.detail.getdetail/6.0/?jsv=2.4.8&appKey=12574478&api=mtop.taobao.detail.getdetail&v=6.0&type=jsonp&dataType=jsonp&callback=mtopjsonp1";
        public static readonly string DescApi = "https://h5api.m.taobao.com/h5/mtop.taobao.detail.getdesc/6.0/?jsv=2.4.8&appKey=12574478&api=mtop.taobao.detail.getdesc&v=6.0&type=jsonp&dataType=jsonp&callback=mtopjsonp2";

        protected abstract Task<TResult> CallApi(string url, string data);

        protected override async Task<TRetInfo<PlatItem>> Analyze()
        {
            TResult detail = await CallApi(DetailApi, "{\"itemNumId\":\"" + TargetItemId + "\"}");
            if (!detail)
            {
                return detail.Message;
            }
            Progress("商品分析: 解析详情接口");
            TRetInfo<PlatItem> ret = ItemParserTaoBao.ParseH5(detail.Message);
            if (!ret || !NeedDetail)
            {
                return ret;
            }
            TResult desc = await CallApi(DescApi, "{\"id\":\"" + TargetItemId + "\",\"f\":\"" + ret.Message + "\"}");
            if (!desc)
            {
                return desc.Message;
            }
            Progress("商品分析: 解析描述");
            return ItemParserTaoBao.ParseDetail_Model_6_0(desc.Message, ret.Result);
        }
    }

    /// <summary>
    /// 不签名不登录调用H5详情接口
    /// </summary>
    public class AnalyzeTask_Hack : AnalyzeTask_TaoBao_Api
    {
        protected override Task<TResult> CallApi(string url, string data)
        {
            return FetchPage(url + "&data=" + StringTool.UrlEncode(data), ItemParserTaoBao.IsPunishH5, true);
        }
    }

    /// <summary>
    /// 通过当前淘宝买手号签名调用H5详情接口
    /// </summary>
    public class AnalyzeTask_TaoBao_H5 : AnalyzeTask_TaoBao_Api
    {
        protected override async Task<TResult> CallApi(string url, string data)
        {
            TaoUser user = (AnalyzeMethod as AnalyzeMethodBuyer)?.User as TaoUser;
            if (user == null)
            {
                return TResult.Error("商品分析: 没有淘宝买手号");
            }
            Progress("商品分析: 买手号调用接口 " + user.Account);
            return await user.CallH5Api(url, data);
        }
    }

    /// <summary>
    /// 浏览器打开商品页面, 截取页面调用的详情接口(及描述接口)结果
    /// </summary>
    public class AnalyzeTask_TaoBao_Cef : AnalyzeTask_Base
    {
        public int TimeLimit = 30 * 1000;
        public int WaitAfterLoad = 3 * 1000;

        protected override async Task<TRetInfo<PlatItem>> Analyze()
        {
            var detail = new TaskCompletionSource<string>();
            var desc = new TaskCompletionSource<string>();
            var loaded = new TaskCompletionSource<bool>();
            CefBrowser browser = AnalyzeMethod.CreateBrowser(PlatTool.ItemToLink(EPlat.TaoBao, TargetItemId, true));
            browser.HookResLoaded("mtop.taobao.detail.getdetail", (b, url, content) => detail.TrySetResult(content));
            browser.HookResLoaded("mtop.taobao.detail.getdesc", (b, url, content) => desc.TrySetResult(content));
            browser.OnFrameLoadEnd += (b, e) => loaded.TrySetResult(true);
            Progress("商品分析: 浏览器打开商品页面");
            browser.Open(true, false);
            try
            {
                Task limit = Task.WhenAny(Task.Delay(TimeLimit), WaitAfter(loaded.Task));
                if (await Task.WhenAny(detail.Task, limit) != detail.Task)
                {
                    return "商品分析: 浏览器没有取得商品数据";
                }
                TRetInfo<PlatItem> ret = ItemParserTaoBao.ParseH5(detail.Task.Result);
                if (!ret || !NeedDetail)
                {
                    return ret;
                }
                if (await Task.WhenAny(desc.Task, limit) != desc.Task)
                {
                    return "商品分析: 浏览器没有取得商品描述";
                }
                return ItemParserTaoBao.ParseDetail_Model_6_0(desc.Task.Result, ret.Result);
            }
            finally
            {
                browser.Shutdown();
            }
        }

        private async Task WaitAfter(Task loaded)
        {
            await loaded;
            await Task.Delay(WaitAfterLoad);
        }
    }

    /// <summary>
    /// 依次执行各分析方法, 第一个成功的结果胜出, 全部失败时返回最后一个失败
    /// </summary>
    public class AnalyzeTask_Chain : AnalyzeTask_Base
    {
        private List<AnalyzeTask_Base> Workers = new List<AnalyzeTask_Base>();

        public void AddWorkers(params AnalyzeTask_Base[] workers)
        {
            Workers.AddRange(workers);
        }

        protected override async Task<TRetInfo<PlatItem>> Analyze()
        {
            TRetInfo<PlatItem> ret = "商品分析: 没有分析方法";
            foreach (var worker in Workers)
            {
                worker.OnProgress += s => Progress(s);
                AddDependTask(worker);
                await worker.WaitEnd();
                ret = worker.RetItem ?? "商品分析: 中断";
                if (ret)
                {
                    break;
                }
            }
            return ret;
        }
    }
}
