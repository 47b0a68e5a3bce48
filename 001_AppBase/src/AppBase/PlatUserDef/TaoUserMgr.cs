using AppBase.CefExt;
using CefSharp;
using Base;
using AppBase.Common;
using System.Web;

namespace AppBase.PlatUserDef
{
    public class TaoUserMgr : PlatUserMgr
    {
        #region 单例

        public static readonly TaoUserMgr Instance = new TaoUserMgr();

        public TaoUserMgr()
        {

        }

        #endregion

        public override EPlat Plat
        {
            get
            {
                return EPlat.TaoBao;
            }
        }

        protected override void DoStartLogin()
        {
            // 登录地址
            string url = "https://login.taobao.com";
            var browser = (ToLoginUser == null) ? new CefBrowser(url, true) : ToLoginUser.CreateBrowser(url);
            browser.OnFrameLoadEnd += OnFrameLoadEnd_AutoComplete;
            browser.Open(true, true);
        }

        private void OnFrameLoadEnd_AutoComplete(CefBrowser browser, FrameLoadEndEventArgs e)
        {
            browser.OnFrameLoadEnd -= OnFrameLoadEnd_AutoComplete;
            browser.OnFrameLoadEnd += OnFrameLoadEnd_TaoBao_PC;

            if (ToLoginUser != null)
            {
                string js = JsExt.JsCommon.rand_num_js + string.Format(@"
function inputAccount()
{{
	var root = document.getElementById('fm-login-id');
	if (root)
	{{
		root.value = '{0}';
		return;
	}}
	setTimeout('inputAccount()', 300);
}}
var delay = custom_rand_float(200, 400);
setTimeout('inputAccount()', delay);
", HttpUtility.JavaScriptStringEncode(ToLoginUser.Account));
                browser.ExecuteScriptAsync(js);

                if(!string.IsNullOrEmpty(ToLoginUser.Password))
                {
                    js = JsExt.JsCommon.rand_num_js + string.Format(@"
function inputPassword()
{{
	var root = document.getElementById('fm-login-password');
	if (root)
	{{
		root.value = '{0}';
		return;
	}}
	setTimeout('inputPassword()', 300);
}}
var delay = custom_rand_float(300, 500);
setTimeout('inputPassword()', delay);
", HttpUtility.JavaScriptStringEncode(ToLoginUser.Password));
                    browser.ExecuteScriptAsync(js);
                }
            }
        }
        
        private async void OnFrameLoadEnd_TaoBao_PC(CefBrowser browser, FrameLoadEndEventArgs e)
        {
            if(e.Url.Contains("my_taobao") || e.Url.Contains("www.taobao.com"))
            {
                if (!e.Url.Contains("login"))
                {
                    browser.OnFrameLoadEnd -= OnFrameLoadEnd_TaoBao_PC;
                    browser.OnFrameLoadEnd += OnFrameLoadEnd_Tmall_H5;
                    browser.Load("https://buy.m.tmall.com/order/addressList.htm");
                }
            }
        }

        private async void OnFrameLoadEnd_Tmall_H5(CefBrowser browser, FrameLoadEndEventArgs e)
        {
            if (e.Url.Contains("tmall.com"))
            {
                TCookies allCookies = await browser.GetAllCookies();
                string sAccount = allCookies.GetValue("_nk_");
                if (string.IsNullOrEmpty(sAccount))
                {
                    return;
                }
                sAccount = HttpUtility.UrlDecode(sAccount);
                sAccount = StringTool.UnicodeToString(sAccount);

                FinishLogin(sAccount, allCookies);

                browser.Shutdown();
            }
        }
    }
}
