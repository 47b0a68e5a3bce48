using System.Collections.Generic;
using System.Threading.Tasks;
using AppBase.Common;
using AppBase.CefExt;
using AppBase.DataBase;
using Base;
using Base.Http;

namespace AppBase.PlatUserDef
{
	public abstract class PlatUserMgr
	{
		public abstract EPlat Plat { get; }

		public PlatUser CurrentUser { get; protected set; }

		public List<PlatUser> AllUsers { get; protected set; } = new List<PlatUser>();

		public bool AddUser(PlatUser user)
		{
			PlatUser u = GetUser(user.Account);
			if (u != null)
			{
				return false;
			}
			AllUsers.Add(user);
			PlatUserExt.OnAddUser?.Invoke(user);
			return true;
		}

		public PlatUser GetUser(string account)
		{
			return AllUsers.Find(o => o.Account == account);
		}

		protected PlatUser ToLoginUser = null;

		public List<PlatUser> GetLoginUsers()
		{
			return AllUsers.FindAll(o => o.IsLogin);
		}

		public async Task<bool> DeleteUser(string account)
		{
			PlatUser u = GetUser(account);
			if (u == null)
			{
				return false;
			}
			AllUsers.Remove(u);
			if (u == CurrentUser)
			{
				CurrentUser = null;
			}
			PlatUserExt.OnDeleteUser?.Invoke(u);
			return await DbWorker.PlatUserDB.DeleteUser(u);
		}

		public void SwitchUser(string account)
		{
			PlatUser user = GetUser(account);
			if (user == null)
			{
				return;
			}
			if (user == CurrentUser)
			{
				if (user.IsLogin)
				{
					OpenPersonal();
				}
				else
				{
					StartLogin(user);
				}
				return;
			}
			else
			{
				// clear 
				if (user.IsLogin)
				{
					string rcPath = PlatUserExt.GetRcPath(Plat);
					CefCookie.DeleteAllCookies(rcPath);
					CefCookie.SetCookieContainer(rcPath, user.Cookies);
				}
				else
				{
					StartLogin(user);
				}
				CurrentUser = user;
			}
			Displayer.Instance.MessageOk("切换到小号 " + user.DisplayName);
			PlatUserExt.OnSwitchUser?.Invoke(CurrentUser);
		}

		public void OpenPersonal()
		{
			if (CurrentUser == null)
			{
				Displayer.Instance.MessageWarn("请选择一个小号");
				return;
			}
			string url = PlatUserExt.GetPersonalUrl(Plat);
			OpenLink(url);
		}

		public void StartLogin(PlatUser user = null)
		{
			ToLoginUser = user;
			DoStartLogin();
		}

		protected virtual void DoStartLogin()
		{

		}

		protected void FinishLogin(string account, TCookies cookies)
		{
			PlatUser user = GetUser(account);
			if (user == null)
			{
				user = PlatUserExt.CreateUser(Plat, account);
				AddUser(user);
			}
			user.ResetCookies(cookies);
			user.SetIsLogin(true);
			DbWorker.PlatUserDB.SaveCookie(user);
			if (user == CurrentUser)
			{
				string rcPath = PlatUserExt.GetRcPath(Plat);
				CefCookie.DeleteAllCookies(rcPath);
				CefCookie.SetCookieContainer(rcPath, user.Cookies);
				Displayer.Instance.MessageOk("小号 " + user.DisplayName + " 登录成功");
			}
			else
			{
				SwitchUser(account);
			}
		}

		public virtual CefBrowser CreateBrowser(string url)
		{
			CefBrowser browser = new CefBrowser(url, PlatUserExt.GetRcPath(Plat));
			return browser;
		}

		public void OpenLink(string url)
		{
			CreateBrowser(url).Open(PlatUserExt.IsBrowserLarge(Plat), true);
		}
	}
}
