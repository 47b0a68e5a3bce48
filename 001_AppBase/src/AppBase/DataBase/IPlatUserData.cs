using System.Threading.Tasks;
using AppBase.PlatUserDef;
using Base;

namespace AppBase.DataBase
{
    /// <summary>
    /// 账户数据
    /// </summary>
    public interface IPlatUserData
    {
        Task<bool> SaveCookie(PlatUser user);

        Task<TCookies> QueryCookies(PlatUser user);

        void QueryUserList();

        Task<bool> DeleteUser(PlatUser user);
    }
}
