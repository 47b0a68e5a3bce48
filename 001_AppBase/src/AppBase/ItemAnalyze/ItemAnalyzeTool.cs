/*
 * Builds item analysis tasks for PinDD, TaoBao and 1688 and runs them to a parsed PlatItem. Each
 * CreateTask_ method sets the target id and flags on a platform task and may attach an
 * AnalyzeMethod. Each Analyze method creates the matching task, subscribes the progress callback,
 * awaits AwaitDrive and returns the task's RetItem. For TaoBao the caller gets an
 * AnalyzeTask_Chain holding three worker tasks, not a single task.
 */
using AppBase.PlatItemDef;
using Base;
using Base.MTask;
using System.Threading.Tasks;

namespace AppBase.ItemAnalyze
{
    /// <summary>
    /// 商品分析工具，各平台商品解析外部接口
    /// </summary>
    public class ItemAnalyzeTool
    {
        public static AnalyzeTask_Base CreateTask_PinDD(string itemId, EAnalyzeMethod_PinDD method = EAnalyzeMethod_PinDD.Buyer, bool manualFix = false)
        {
            // Vip6 uses its own task type, which receives only the item id: manualFix is not
            // passed and no AnalyzeMethod is assigned here.
            if (method == EAnalyzeMethod_PinDD.Vip6)
                return new AnalyzeTask_PinDD_Vip6()
                {
                    TargetItemId = itemId
                };

            AnalyzeTask_Base task = new AnalyzeTask_PinDD_Web
            {
                TargetItemId = itemId,
                ManualFix = manualFix,
            };

            // Only Default and Buyer assign an AnalyzeMethod; any other enum value leaves it as
            // AnalyzeTask_PinDD_Web sets it.
            switch (method)
            {
                case EAnalyzeMethod_PinDD.Default:
                    task.AnalyzeMethod = new AnalyzeMethodDefault();
                    break;
                case EAnalyzeMethod_PinDD.Buyer:
                    task.AnalyzeMethod = new AnalyzeMethodBuyer(AppBase.Common.EPlat.PinDD);
                    break;
            }
            return task;
        }

        public static AnalyzeTask_Base CreateTask_TaoBao(string itemId, EAnalyzeMethod_TaoBao method = EAnalyzeMethod_TaoBao.Buyer, bool manualFix = false, bool needDetail = true)
        {
            AnalyzeTask_Chain task_chain = new AnalyzeTask_Chain()
            {
                TargetItemId = itemId,
                ManualFix = manualFix,
                NeedDetail = needDetail,
            };
            AnalyzeTask_Base task_hack = new AnalyzeTask_Hack() { TargetItemId = itemId, NeedDetail = needDetail };
            AnalyzeTask_Base task_h5 = new AnalyzeTask_TaoBao_H5()
            {
                TargetItemId = itemId,
                ManualFix = manualFix,
                NeedDetail = needDetail,
            };
            // Of the three workers, only the H5 one gets an explicit AnalyzeMethod.
            task_h5.AnalyzeMethod = new AnalyzeMethodBuyer(AppBase.Common.EPlat.TaoBao);

            AnalyzeTask_Base task_cef = new AnalyzeTask_TaoBao_Cef()
            {
                TargetItemId = itemId,
                ManualFix = manualFix,
                NeedDetail = needDetail
            };

            // Workers are added in the order hack, H5, Cef. Callers drive the chain and read
            // RetItem from it, not from the workers.
            task_chain.AddWorkers(task_hack, task_h5, task_cef);
            return task_chain;
        }

        public static AnalyzeTask_Base CreateTask_1688(string itemId, EAnalyzeMethod_1688 method = EAnalyzeMethod_1688.Buyer, bool manualFix = false, bool needDetail = true)
        {
            AnalyzeTask_Base task = new AnalyzeTask_1688_H5
            {
                TargetItemId = itemId,
                ManualFix = manualFix,
                NeedDetail = needDetail
            };

            switch (method)
            {
                case EAnalyzeMethod_1688.Default:
                    task.AnalyzeMethod = new AnalyzeMethodDefault();
                    break;
                case EAnalyzeMethod_1688.Buyer:
                    task.AnalyzeMethod = new AnalyzeMethodBuyer(AppBase.Common.EPlat.I688);
                    break;
            }
            return task;
        }

        public static async Task<TRetInfo<PlatItem>> AnalyzePinDDItem(string itemId, EAnalyzeMethod_PinDD method = EAnalyzeMethod_PinDD.Buyer, bool manualFix = false, Action_S onProgress = null)
        {
            AnalyzeTask_Base task = CreateTask_PinDD(itemId, method, manualFix);
            // A string return relies on TRetInfo's implicit conversion from string, giving a
            // result that carries "-".
            if (task == null)
                return "-";

            // Adding a null onProgress to the event does nothing, so the callback is optional.
            // RetItem is read only after AwaitDrive completes.
            task.OnProgress += onProgress;
            await task.AwaitDrive();
            return task.RetItem;
        }

        /// <summary>
        /// needDetail defaults to false here, while CreateTask_TaoBao defaults it to true.
        /// </summary>
        public static async Task<TRetInfo<PlatItem>> AnalyzeTaoBaoItem(string itemId, EAnalyzeMethod_TaoBao method = EAnalyzeMethod_TaoBao.Buyer, bool manualFix = false, bool needDetail = false, Action_S onProgress = null)
        {
            AnalyzeTask_Base task = CreateTask_TaoBao(itemId, method, manualFix, needDetail);
            if (task == null)
                return "-";

            task.OnProgress += onProgress;
            await task.AwaitDrive();
            return task.RetItem;
        }

        public static async Task<TRetInfo<PlatItem>> Analyze1688Item(string itemId, EAnalyzeMethod_1688 method = EAnalyzeMethod_1688.Buyer, bool manualFix = false, bool needDetail = false, Action_S onProgress = null)
        {
            AnalyzeTask_Base task = CreateTask_1688(itemId, method, manualFix, needDetail);
            if (task == null)
                return "-";

            task.OnProgress += onProgress;
            await task.AwaitDrive();
            return task.RetItem;
        }

    }
}
