using System;
using System.Threading.Tasks;
using AppBase.PlatItemDef;
using Base;

namespace AppBase.ItemAnalyze
{
    public class AnalyzeTask_Hack : AnalyzeTask_Base
    {
        protected override Task<TRetInfo<PlatItem>> Analyze()
        {
            throw new NotImplementedException("issue 4: Taobao item analysis");
        }
    }

    public class AnalyzeTask_TaoBao_H5 : AnalyzeTask_Base
    {
        protected override Task<TRetInfo<PlatItem>> Analyze()
        {
            throw new NotImplementedException("issue 4: Taobao item analysis");
        }
    }

    public class AnalyzeTask_TaoBao_Cef : AnalyzeTask_Base
    {
        protected override Task<TRetInfo<PlatItem>> Analyze()
        {
            throw new NotImplementedException("issue 5: Embedded browser");
        }
    }

    public class AnalyzeTask_Chain : AnalyzeTask_Base
    {
        public void AddWorkers(params AnalyzeTask_Base[] workers)
        {
            throw new NotImplementedException("issue 4: Taobao item analysis");
        }

        protected override Task<TRetInfo<PlatItem>> Analyze()
        {
            throw new NotImplementedException("issue 4: Taobao item analysis");
        }
    }
}
