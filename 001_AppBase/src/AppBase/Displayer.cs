using System.Threading.Tasks;
using AppBase.CefExt;
using AppBase.Common;
using Base;

namespace AppBase
{
	public class Displayer
	{
		public static Displayer Instance = new Displayer();

		public virtual void ShowBrowser(CefBrowser browser, bool large, bool statusBar)
		{
			
		}

		public virtual void CloseBrowser(CefBrowser browser)
		{
			
		}

		public virtual void MessageHint(string hint)
		{

		}

		public virtual void MessageOk(string tips)
		{

		}

		public virtual void MessageWarn(string tips)
		{

		}

		public virtual void MessageError(string tips)
		{

		}

		public virtual void MessageBoxOk(string title, string message)
		{
			
		}

		public virtual Task<bool> MessageBoxOkCancel(string title, string message, System.Action onOk = null, System.Action onCancel = null)
		{
			return Define.EmptyTask(false);
		}

	}
}
