using System.Threading.Tasks;
using AppBase.Common;
using AppBase.CefExt;
using AppBase.DataBase;
using Base;
using Base.Http;

namespace AppBase.PlatUserDef
{
	public abstract class PlatUser
	{
		public abstract EPlat Plat { get; }

		public string Account { get; private set; }

		public string PlatId { get; protected set; }

		public string PlatToken { get; protected set; }

		public bool IsLogin { get; private set; } = false;

		public TCookies Cookies { get; private set; } = new TCookies();

		public string Password;

		public string Pid;

		public PlatUser(string account)
		{
			Account = account;
		}

		public virtual string DisplayName
		{
			get { return Account; }
		}

		public virtual void ResetCookies(TCookies cookies)
		{
			if (cookies == null)
			{
				return;
			}
			Cookies = cookies;
		}

		public void SetIsLogin(bool b)
		{
			IsLogin = b;
			PlatUserExt.OnLoginState?.Invoke(this);
		}

		public virtual LightHttp CreateHttp(string url)
		{
			LightHttp http = new LightHttp(url);
			http.SetCookies(Cookies);
			return http;
		}

		public virtual CefBrowser CreateBrowser(string url)
		{
			CefBrowser browser = new CefBrowser(url, true);
			browser.SetCookieContainer(Cookies);
			return browser;
		}

		public void OpenLink(string url)
		{
			CreateBrowser(url).Open(PlatUserExt.IsBrowserLarge(Plat), true);
		}

		public virtual Task CheckLogin()
		{
			return Define.EmptyTask();
		}

		public async Task CheckOnline()
		{
			TCookies cookies = await DbWorker.PlatUserDB.QueryCookies(this);
			ResetCookies(cookies);
			await CheckLogin();
		}
	}
}
