using AppBase;
using AppBase.CefExt;
using AppBase.DataBase;
using AppBase.PlatUserDef;
using Base;

namespace AppBase
{
	public class BaseMgr : Singleton<BaseMgr>
	{
		public void Init()
		{
			DbWorker.Init();
		}

		public void Start()
		{

		}

		public void Enter()
		{
			PlatUserExt.ReadUserListFromDB();
			CefBrowser.InitCef();
		}

		public void Breathe(int interval)
		{
			GlobalTimer.Instance.Breathe(interval);
			LoopDriver.Instance.Breathe(interval);
		}

		public void Quit()
		{
			CefSharp.Cef.Shutdown();
		}
	}
}
