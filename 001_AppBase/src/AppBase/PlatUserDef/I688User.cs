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
			TCookies cook = Cookies.Filter(".1688.com");
			http.SetCookies(cook);
			return http;
		}

		public override async Task CheckLogin()
		{
			LightHttp http = CreateHttp("https://lift2.m.1688.com/page/receiveAddressList.html");
			string str = await http.DoGet();
			bool b = str.Contains("管理收货地址");
			SetIsLogin(b);
		}
	}
}
