using AppBase.Common;

namespace AppBase.PlatUserDef
{
	public class AliUserMgr : PlatUserMgr
	{
		public static readonly AliUserMgr Instance = new AliUserMgr();

		public override EPlat Plat => EPlat.Alimama;
	}
}
