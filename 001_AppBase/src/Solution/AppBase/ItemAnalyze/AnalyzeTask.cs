using System;
using AppBase.PlatItemDef;
using Base;
using Base.MTask;

namespace AppBase.ItemAnalyze
{
    /// <summary>
    /// 商品分析任务, RetItem被设置时结束
    /// </summary>
    public abstract class AnalyzeTask_Base : TaskBase
    {
        public string TargetItemId;
        public bool ManualFix = false;
        public bool NeedDetail = false;
        public AnalyzeMethodDefault AnalyzeMethod = new AnalyzeMethodDefault();
        public TRetInfo<PlatItem> RetItem { get; protected set; }

        protected override bool IsSelfFinished => RetItem != null;

        protected override void DoStart()
        {
            throw new NotImplementedException("issue 3: PinDuoDuo item analysis");
        }
    }

    public class AnalyzeTask_PinDD_Web : AnalyzeTask_Base { }

    public class AnalyzeTask_PinDD_Vip6 : AnalyzeTask_Base { }

    public class AnalyzeTask_Hack : AnalyzeTask_Base { }

    public class AnalyzeTask_TaoBao_H5 : AnalyzeTask_Base { }

    public class AnalyzeTask_TaoBao_Cef : AnalyzeTask_Base { }

    public class AnalyzeTask_Chain : AnalyzeTask_Base
    {
        public void AddWorkers(params AnalyzeTask_Base[] workers)
        {
            throw new NotImplementedException("issue 4: Taobao item analysis");
        }
    }
}
