using AppBase.Common;

namespace AppBase.PlatUserDef
{
	public class AliUser : PlatUser
	{
		public AliUser(string account) : base(account)
		{

		}

		public override EPlat Plat => EPlat.Alimama;
	}
}
