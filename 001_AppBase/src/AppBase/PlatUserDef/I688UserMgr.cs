using System.Web;
using AppBase.Common;
using AppBase.CefExt;
using Base;
using Base.Http;
using CefSharp;

namespace AppBase.PlatUserDef
{
	public class I688UserMgr : PlatUserMgr
	{
		public static readonly I688UserMgr Instance = new I688UserMgr();

		public override EPlat Plat => EPlat.I688;

		protected override void DoStartLogin()
		{
			CefBrowser browser = new CefBrowser("https://login.1688.com/member/signin.htm", true);
			browser.OnFrameLoadEnd += OnFrameLoadEnd_AutoComplete;
			browser.Open(true, true);
		}

		private void OnFrameLoadEnd_AutoComplete(CefBrowser browser, FrameLoadEndEventArgs e)
		{
			browser.OnFrameLoadEnd -= OnFrameLoadEnd_AutoComplete;
			browser.OnFrameLoadEnd += OnFrameLoadEnd_Address;
			if (ToLoginUser != null)
			{
				string js1 = string.Format("document.getElementById('fm-login-id').value = '{0}';", HttpUtility.JavaScriptStringEncode(ToLoginUser.Account));
				if (!string.IsNullOrEmpty(ToLoginUser.Password))
				{
					js1 += string.Format("document.getElementById('fm-login-password').value = '{0}'", HttpUtility.JavaScriptStringEncode(ToLoginUser.Password));
				}
				e.Frame.ExecuteJavaScriptAsync(js1, "about:blank");
			}
		}

		private async void OnFrameLoadEnd_Address(CefBrowser browser, FrameLoadEndEventArgs e)
		{
			if (e.Url == "https://work.1688.com/?tracelog=login_target_is_blank_1688")
			{
				browser.Load("https://lift2.m.1688.com/page/receiveAddressList.html");
			}
			else if (e.Url == "https://lift2.m.1688.com/page/receiveAddressList.html")
			{
				browser.Load("https://trade2.m.1688.com/page/buyerOrderList.html?status=waitbuyerpay");
			}
			else if (e.Url == "https://trade2.m.1688.com/page/buyerOrderList.html?status=waitbuyerpay")
			{
				TCookies cookies = await browser.GetAllCookies();
				string userName = cookies.GetValue("__cn_logon_id__");
				userName = HttpUtility.UrlDecode(userName);
				if (string.IsNullOrEmpty(userName))
				{
					return;
				}
				FinishLogin(userName, cookies);
				browser.Shutdown();
			}
		}
	}
}
