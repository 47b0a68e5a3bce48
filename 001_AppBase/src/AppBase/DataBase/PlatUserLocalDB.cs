/*
 * Stores platform accounts in a local SQLite file, one row per account in the platuser table. Each
 * row is found by a key made of the platform index and the account, and that key is kept in the
 * account column. The constructor opens the shared static connection and starts creating the table
 * if it is absent. SaveCookie, QueryCookies and DeleteUser reach a row through GetUniqueKey.
 * QueryUserList walks every row, splits each key back with DecUniqueKey and passes the account to
 * PlatUserExt.CreateUserFromDB. SqliteHelper logs failures and returns zero, null or default, so a
 * false result can mean either no row or an error.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using AppBase.PlatUserDef;
using AppBase.Common;
using Base;

namespace AppBase.DataBase
{
    /// <summary>
    /// 账户本地数据库
    /// </summary>
    public class PlatUserLocalDB : Singleton<PlatUserLocalDB>, IPlatUserData
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        static SQLiteConnection Connection = null;
        /// <summary>
        /// 数据库地址
        /// </summary>
        static readonly string db_path = UtilFolder.LocalDB + "/platuser.db";

        /// <summary>
        /// 构造
        /// </summary>
        public PlatUserLocalDB()
        {
            // Connection is static, so each new instance replaces the connection every instance
            // uses.
            Connection = SqliteHelper.GetConnection( db_path );
            // InitTable is async void, so the constructor returns before the table check and
            // create have finished.
            InitTable();
        }

        /// <summary>
        /// 初始化表格
        /// </summary>
        async void InitTable()
        {
            if( await Connection.HasTable( "platuser" ) ) return;
            // The account column receives the combined key from GetUniqueKey, not the bare
            // account.
            string sql = "create table platuser (account varchar(128), password varchar(128), cookie text, pid varchar(64))";
            SqliteHelper.ExecuteNonQueryAsync( Connection, sql );
        }

        /// <summary>
        /// 构造主键
        /// </summary>
        /// <param name="user">账户</param>
        /// <returns>唯一键</returns>
        string GetUniqueKey(PlatUser user)
        {
            // The key is the platform index, an underscore and the account, e.g. index 3 and
            // account abc give 3_abc.
            return string.Format("{0}_{1}",PlatTool.PlatToIndex(user.Plat),user.Account);
        }

        /// <summary>
        /// 解析唯一键
        /// </summary>
        /// <param name="key">唯一使用值</param>
        /// <param name="plat">平台</param>
        /// <param name="account">账户</param>
        void DecUniqueKey( string key, out EPlat plat, out string account )
        {
            // Splitting into at most two parts keeps underscores inside the account: 3_a_b gives
            // index 3 and account a_b.
            var items = key.Split(new char[]{'_'}, 2);
            int platIndex = Convert.ToInt32(items[0]);
            plat = PlatTool.IndexToPlat(platIndex);
            account = items[1];
        }

        /// <summary>
        /// 保证数据表的有效性
        /// </summary>
        /// <returns>执行结果</returns>
        async Task<bool> CheckRecord(PlatUser user)
        {
            string key = GetUniqueKey(user);
            var sql = "select count(*) from platuser where account=@account";
            // A count above zero means the row exists. An error also reads as zero and falls
            // through to the insert.
            if (await SqliteHelper.ExecuteScalarAsync<int>(Connection,sql,new SQLiteParameter("@account",key)) > 0) return true;
            
            // A new row carries only the key, so password, cookie and pid stay NULL.
            sql = "insert into platuser(account) values(@account)";
            return await SqliteHelper.ExecuteNonQueryAsync(Connection,sql,new SQLiteParameter("@account",key)) > 0;
        }

        /// <summary>
        /// 设置账户的Cookie
        /// </summary>
        /// <param name="user">账户</param>
        /// <returns>执行结果</returns>
        public async Task<bool> SaveCookie(PlatUser user)
        {
            if(!(await CheckRecord(user))) return false;
            var key = GetUniqueKey( user );
            var cookieString = user.Cookies.GetEnt();
            var sql = "update platuser set cookie=@cookie where account=@account";
            // A null cookie string is stored as empty text. The result is true when at least one
            // row was updated.
            return await SqliteHelper.ExecuteNonQueryAsync(Connection,sql,new SQLiteParameter("@cookie",cookieString ?? string.Empty),new SQLiteParameter("@account",key)) > 0;
        }

        /// <summary>
        /// 查询Cookie
        /// </summary>
        /// <returns>Cookie表</returns>
        public async Task<TCookies> QueryCookies(PlatUser user)
        {
            var sql = "select cookie from platuser where account=@account";
            // With no matching row the scalar is null and the helper returns null, which FromEnt
            // then receives.
            var cookieEnt = await SqliteHelper.ExecuteScalarAsync<string>(Connection,sql,new SQLiteParameter("@account",GetUniqueKey(user)));
            return TCookies.FromEnt(cookieEnt);
        }

        /// <summary>
        /// 查询记录表
        /// </summary>
        public async void QueryUserList()
        {
            var sql = "select * from platuser";
            using var reader = await SqliteHelper.ExecuteReaderAsync( Connection, sql );

            while( await reader.ReadAsync() )
            {
                // GetValue gives null for NULL columns, such as password and pid on rows created
                // by CheckRecord.
                var key = SqliteHelper.GetValue<string>( reader, "account" );
                var pwd = SqliteHelper.GetValue<string>( reader, "password" );
                var cookieEnt = SqliteHelper.GetValue<string>( reader, "cookie" );
                var pid = SqliteHelper.GetValue<string>( reader, "pid" );

                EPlat plat;
                string account;
                DecUniqueKey( key, out plat, out account );
                var cookies = TCookies.FromEnt(cookieEnt);
                PlatUserExt.CreateUserFromDB(plat, account, pwd, cookies, pid);
                // Waits 100 ms after each row, so N rows take at least N times 100 ms. Being async
                // void, the method cannot be awaited by its caller.
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// 删除账户
        /// </summary>
        /// <param name="user">账户</param>
        public async Task<bool> DeleteUser(PlatUser user)
        {
            var key = GetUniqueKey( user );
            var sql = "delete from platuser where account=@account";
            return await SqliteHelper.ExecuteNonQueryAsync( Connection, sql, new SQLiteParameter("@account",key) ) > 0;
        }
    }
}
