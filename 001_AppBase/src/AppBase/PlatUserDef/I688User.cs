using System.Threading.Tasks;
using AppBase.Common;
using Base;
using Base.Http;

namespace AppBase.PlatUserDef
{
	public class I688User : PlatUser
	{
		public I688User(string account) : base(account)
		{

		}

		public override EPlat Plat => EPlat.I688;

		public override LightHttp CreateHttp(string url)
		{
			LightHttp http = new LightHttp(url);
			http.SetCookies(Cookies.Filter(".1688.com"));
			return http;
		}

		public override async Task CheckLogin()
		{
			LightHttp http = CreateHttp("https://lift2.m.1688.com/page/receiveAddressList.html");
			string str = await http.DoGet();
			SetIsLogin(str.Contains("管理收货地址"));
		}
	}
}
