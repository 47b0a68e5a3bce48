using Base.MTask;

namespace AppBase.PlatUserDef
{
	public class PlatUserCheckLogin : TaskBase
	{
		public PlatUser TargetUser { get; private set; }

		public PlatUserCheckLogin(PlatUser user)
		{
			TargetUser = user;
		}

		protected override async void DoStart()
		{
			await TargetUser.CheckLogin();
			IsSelfFinishedFlag = true;
			if (!TargetUser.IsLogin)
			{
				return;
			}
			PlatUserMgr mgr = PlatUserExt.GetMgr(TargetUser.Plat);
			if (mgr.CurrentUser != null)
			{
				return;
			}
			mgr.SwitchUser(TargetUser.Account);
		}
	}
}
