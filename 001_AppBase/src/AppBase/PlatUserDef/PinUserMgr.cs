using System.Threading.Tasks;
using System.Web;
using AppBase.Common;
using AppBase.CefExt;
using Base;
using CefSharp;
using Newtonsoft.Json.Linq;

namespace AppBase.PlatUserDef
{
	public class PinUserMgr : PlatUserMgr
	{
		public static readonly PinUserMgr Instance = new PinUserMgr();

		public override EPlat Plat => EPlat.PinDD;

		private string UserAccount = string.Empty;

		protected override void DoStartLogin()
		{
			CefBrowser browser = new CefBrowser("https://mobile.yangkeduo.com/login.html?from=https%3A%2F%2Fmobile.yangkeduo.com%2Fpersonal.html", true);
			browser.OnFrameLoadEnd += OnFrameLoadEnd_Login;
			browser.SetUserAgent(Base.Http.LightHttp.UserAgent_Mobile);
			browser.HookPostData("login_mobile", OnPostLoginData);
			browser.Open(false, true);
		}

		private void OnPostLoginData(CefBrowser browser, string url, string data)
		{
			JObject jo = JObject.Parse(data);
			UserAccount = jo["mobile"].Value<string>();
		}

		private async void OnFrameLoadEnd_Login(CefBrowser browser, FrameLoadEndEventArgs e)
		{
			browser.OnFrameLoadEnd -= OnFrameLoadEnd_Login;
			browser.OnFrameLoadEnd += OnFrameLoadEnd_Personal;
			if (ToLoginUser == null)
			{
				return;
			}
			await Task.Delay(1000);
			string js = string.Format(@"{0}
var input_mobile = document.getElementById('user-mobile')
hack_react_modify(input_mobile, '{1}')", JsExt.JsCommon.hack_react_modify_js, HttpUtility.JavaScriptStringEncode(ToLoginUser.Account));
			browser.ExecuteScriptAsync(js);
		}

		private async void OnFrameLoadEnd_Personal(CefBrowser browser, FrameLoadEndEventArgs e)
		{
			if (!e.Url.Contains("/personal.html") ||
			    e.Url.Contains("/login.html"))
			{
				return;
			}
			TCookies cookies = await browser.GetAllCookies();
			FinishLogin(UserAccount, cookies);
			browser.Shutdown();
		}
	}
}
