using AppBase.Common;

namespace AppBase.PlatUserDef
{
	public class DuoUser : PlatUser
	{
		public DuoUser(string account) : base(account)
		{

		}

		public override EPlat Plat => EPlat.DuoDuo;
	}
}
