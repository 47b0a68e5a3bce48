using AppBase.Common;

namespace AppBase.PlatUserDef
{
	public class DuoUserMgr : PlatUserMgr
	{
		public static readonly DuoUserMgr Instance = new DuoUserMgr();

		public override EPlat Plat => EPlat.DuoDuo;
	}
}
