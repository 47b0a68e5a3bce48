using System;
using System.Collections.Generic;
using AppBase.Common;
using AppBase.CefExt;
using AppBase.DataBase;
using Base;
using Base.MTask;

namespace AppBase.PlatUserDef
{
	public static class PlatUserExt
	{
		public static Dictionary<EPlat, PlatUserMgr> UserMgrs { get; private set; } = new Dictionary<EPlat, PlatUserMgr>();

		public static Dictionary<EPlat, TaskPool> InitPools { get; private set; } = new Dictionary<EPlat, TaskPool>();

		public static Action<PlatUser> OnAddUser = null;

		public static Action<PlatUser> OnDeleteUser = null;

		public static Action<PlatUser> OnSwitchUser = null;

		public static Action<PlatUser> OnLoginState = null;

		static PlatUserExt()
		{
			UserMgrs[EPlat.PinDD] = PinUserMgr.Instance;
			UserMgrs[EPlat.TaoBao] = TaoUserMgr.Instance;
			UserMgrs[EPlat.I688] = I688UserMgr.Instance;
			UserMgrs[EPlat.DuoDuo] = DuoUserMgr.Instance;
			UserMgrs[EPlat.Alimama] = AliUserMgr.Instance;

			InitPools[EPlat.PinDD] = new TaskPool(1, true);
			InitPools[EPlat.TaoBao] = new TaskPool(1, true);
			InitPools[EPlat.I688] = new TaskPool(1, true);
			InitPools[EPlat.DuoDuo] = new TaskPool(1, true);
			InitPools[EPlat.Alimama] = new TaskPool(1, true);
		}

		public static void ReadUserListFromDB()
		{
			DbWorker.PlatUserDB.QueryUserList();
		}

		public static PlatUser CreateUserFromDB(EPlat plat, string account, string password, TCookies cookies, string pid)
		{
			PlatUser user = CreateUser(plat, account);
			if (user == null)
			{
				return null;
			}
			user.Password = password;
			user.Pid = pid;
			user.ResetCookies(cookies);
			user.CheckLogin();
			GetMgr(plat).AddUser(user);
			PlatUserCheckLogin task = new PlatUserCheckLogin(user);
			InitPools[plat].AddTask(task, false);
			return user;
		}

		public static PlatUser CreateUser(EPlat plat, string account)
		{
			switch (plat)
			{
				case EPlat.PinDD:
					return new PinUser(account);
				case EPlat.TaoBao:
					return new TaoUser(account);
				case EPlat.DuoDuo:
					return new DuoUser(account);
				case EPlat.I688:
					return new I688User(account);
				case EPlat.Alimama:
					return new AliUser(account);
			}
			return null;
		}

		public static PlatUserMgr GetMgr(EPlat plat)
		{
			if (!UserMgrs.ContainsKey(plat))
			{
				return null;
			}
			return UserMgrs[plat];
		}

		public static string GetRcPath(EPlat plat)
		{
			return UtilFolder.CefCache + "/user/" + PlatTool.ECPlatToBrief(plat);
		}

		public static string GetPersonalUrl(EPlat plat)
		{
			switch (plat)
			{
				case EPlat.TaoBao:
					return "https://i.taobao.com/my_taobao.htm";
				case EPlat.PinDD:
					return "https://mobile.yangkeduo.com/personal.html";
				case EPlat.I688:
					return "https://work.1688.com/?_path_=buyer2017Base/2017buyerbase_trade/receiveAddresses";
				case EPlat.WeiDian:
					return "https://i.weidian.com/index.php";
				case EPlat.Alimama:
					return "https://pub.alimama.com";
				case EPlat.DuoDuo:
					return "https://jinbao.pinduoduo.com/promotion/single-promotion";
			}
			return string.Empty;
		}

		public static bool IsBrowserLarge(EPlat plat)
		{
			if (plat == EPlat.PinDD || plat == EPlat.WeiDian)
			{
				return false;
			}
			return true;
		}

		public static CefBrowser CreateBrowser(string url)
		{
			EPlat p = PlatTool.LinkToPlat(url);
			PlatUserMgr mgr = GetMgr(p);
			if (mgr != null)
			{
				return mgr.CreateBrowser(url);
			}
			return new CefBrowser(url);
		}

		public static void OpenLink(string url)
		{
			EPlat p = PlatTool.LinkToPlat(url);
			if (p == EPlat.PinDD)
			{
				System.Diagnostics.Process.Start(url);
				return;
			}
			CreateBrowser(url).Open(IsBrowserLarge(p), true);
		}
	}
}
