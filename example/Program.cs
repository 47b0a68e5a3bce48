using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using AppBase;
using AppBase.CefExt;
using AppBase.ItemAnalyze;
using AppBase.PlatItemDef;
using AppBase.PlatUserDef;
using Base;

namespace Example
{
    /// <summary>A Displayer that prints its messages (a host shows them).</summary>
    class PrintDisplayer : Displayer
    {
        public override void MessageOk(string tips) => Console.WriteLine("[ok] " + tips);
        public override void MessageWarn(string tips) => Console.WriteLine("[warn] " + tips);
        public override void MessageError(string tips) => Console.WriteLine("[error] " + tips);
    }

    static class Program
    {
        /// <summary>Example PINDD_ID TAOBAO_ID 1688_ID: analyses one item of each platform and lists the saved buyer accounts.</summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example.exe PINDD_ID TAOBAO_ID 1688_ID");
                return 2;
            }
            var form = new Form { ShowInTaskbar = false };
            form.Handle.ToString();
            CefBrowser.Invoker = form;
            Displayer.Instance = new PrintDisplayer();
            BaseMgr.Instance.Init();
            BaseMgr.Instance.Start();
            BaseMgr.Instance.Enter();
            var timer = new System.Windows.Forms.Timer { Interval = 10 };
            timer.Tick += (s, e) => BaseMgr.Instance.Breathe(timer.Interval);
            timer.Start();

            int exitCode = 1;
            form.BeginInvoke(new Action(async () =>
            {
                var pindd = await ItemAnalyzeTool.AnalyzePinDDItem(args[0], EAnalyzeMethod_PinDD.Default);
                var taobao = await ItemAnalyzeTool.AnalyzeTaoBaoItem(args[1]);
                var alibaba = await ItemAnalyzeTool.Analyze1688Item(args[2], EAnalyzeMethod_1688.Default);
                exitCode = Print("PinDuoDuo", pindd) & Print("Taobao", taobao) & Print("1688", alibaba) ? 0 : 1;
                Console.WriteLine("buyer accounts:");
                foreach (var user in PlatUserExt.UserMgrs.Values.SelectMany(m => m.AllUsers))
                    Console.WriteLine("  {0} {1} {2}", user.Plat, user.Account, user.IsLogin ? "logged in" : "logged out");
                BaseMgr.Instance.Quit();
                Application.Exit();
            }));
            Application.Run();
            return exitCode;
        }

        static bool Print(string plat, TRetInfo<PlatItem> ret)
        {
            if (!ret)
            {
                Console.WriteLine("{0}: {1}", plat, ret.Message);
                return false;
            }
            var item = ret.Result;
            Console.WriteLine("{0} {1}: {2}", plat, item.ID, item.Title);
            Console.WriteLine("  price {0:0.00} - {1:0.00}, stock {2}", item.MinPrice, item.MaxPrice, item.TotalStock);
            foreach (var sku in item.SkuProducts)
                Console.WriteLine("  {0}: {1:0.00} x {2}", sku.OptionPath, sku.Price, sku.Stock);
            return true;
        }
    }
}
