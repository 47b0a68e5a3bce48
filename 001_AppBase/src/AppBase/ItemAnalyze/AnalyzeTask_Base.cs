using System;
using System.Threading.Tasks;
using AppBase.CefExt;
using AppBase.PlatItemDef;
using Base;
using Base.MTask;

namespace AppBase.ItemAnalyze
{
    /// <summary>
    /// 商品分析任务, RetItem被设置时结束
    /// </summary>
    public abstract class AnalyzeTask_Base : TaskRetInfo<PlatItem>
    {
        public string TargetItemId;
        public bool ManualFix = false;
        public bool NeedDetail = false;
        public AnalyzeMethodDefault AnalyzeMethod = new AnalyzeMethodDefault();
        public TRetInfo<PlatItem> RetItem => RetInfo;

        protected override async void DoStart()
        {
            TRetInfo<PlatItem> ret;
            try
            {
                ret = await Analyze();
            }
            catch (Exception e)
            {
                GLogger.Exception(e.ToString());
                ret = "商品分析: " + e.Message;
            }
            Progress(ret ? "商品分析: 完成" : ret.Message);
            if (ret) Success(ret.Result); else Fail(ret.Message);
        }

        protected abstract Task<TRetInfo<PlatItem>> Analyze();

        protected void Progress(string step)
        {
            OnProgress?.Invoke(step);
        }

        /// <summary>
        /// 获取页面; 遇到验证页面时, ManualFix则打开浏览器等待手动通过后重新获取, 否则失败
        /// </summary>
        protected async Task<TResult> FetchPage(string url, Func<string, bool> isPunish, bool mobile = false)
        {
            while (true)
            {
                Progress("商品分析: 获取页面 " + url);
                TResult page = await AnalyzeMethod.FetchPage(url, mobile);
                if (!page || isPunish == null || !isPunish(page.Message))
                {
                    return page;
                }
                if (!ManualFix)
                {
                    return TResult.Error("商品分析: 遇到验证页面 " + url);
                }
                Progress("商品分析: 遇到验证页面, 请在浏览器中手动通过后关闭");
                var closed = new TaskCompletionSource<bool>();
                CefBrowser browser = AnalyzeMethod.CreateBrowser(url);
                browser.OnClosed += b => closed.TrySetResult(true);
                browser.Open();
                await closed.Task;
            }
        }
    }
}
