using System.Threading.Tasks;
using AppBase.Common;
using Base.Http;

namespace AppBase.PlatUserDef
{
	public class PinUser : PlatUser
	{
		public PinUser(string account) : base(account)
		{
			
		}

		public override EPlat Plat => EPlat.PinDD;

		public override async Task CheckLogin()
		{
			LightHttp  http = CreateHttp("https://mobile.yangkeduo.com/personal_profile.html");
			string str = await http.DoGet();
			if (string.IsNullOrEmpty(str))
			{
				return;
			}
			string nickName = StringTool.RegexExtractJsonValue(str, "nickname");
			SetIsLogin(!string.IsNullOrEmpty(nickName));
		}
	}
}
