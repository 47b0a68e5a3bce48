/*
 * Wraps System.Data.SQLite calls as extension methods on SQLiteConnection. It opens a file-backed
 * connection, checks for a table, and runs scalar, non-query and reader commands with or without
 * parameters. Each command method creates a command on the given connection and awaits it. Any
 * exception is logged through GLogger and turned into default(T), 0 or null, so callers see
 * failures only as empty results. GetValue reads one column from a reader, converting it and
 * falling back to a given value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Runtime;
using System.Data.SQLite;
using System.Data.Common;
using System.Data.Sql;
using Base;
using AppBase.Common;

namespace AppBase.DataBase 
{
    /// <summary>
    /// sqlite3数据库助手
    /// </summary>
    public static class SqliteHelper
    {
        /// <summary>
        /// 获得一个连接
        /// </summary>
        /// <param name="db_path">数据库地址</param>
        /// <returns>连接</returns>
        public static SQLiteConnection GetConnection( string db_path )
        {
            // Creates an empty database file when none exists at the path. The returned connection
            // is already open and stays with the caller.
            if (!File.Exists(db_path )) SQLiteConnection.CreateFile( db_path );
            var conn = new SQLiteConnection( "Data Source=" + db_path + ";Version=3;" );
            conn.Open();
            return conn;
        }

        /// <summary>
        /// 检查表名是否存在
        /// </summary>
        /// <param name="conn">连接</param>
        /// <param name="table">表名</param>
        public static async Task<bool> HasTable( this SQLiteConnection conn, string table )
        {
            // Looks the name up in sqlite_master, passing it as a parameter. A count above zero
            // means the table exists.
            string sql = "select count(*) from sqlite_master where type='table' and name=@name;";
            return await conn.ExecuteScalarAsync<int>(sql, new SQLiteParameter("@name", table)) > 0;
        }

        /// <summary>
        /// 执行可查询SQL
        /// </summary>
        /// <typeparam name="T">结果类型</typeparam>
        /// <param name="conn">数据库连接</param>
        /// <param name="cmdText">执行文本</param>
        public static async Task<T> ExecuteScalarAsync<T>( this SQLiteConnection conn, string cmdText )
        {
            try 
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = cmdText;
                var val = await cmd.ExecuteScalarAsync();
                // No result gives null, which becomes default(T), e.g. null for string or 0 for
                // int.
                if( val == null ) return default(T);
                // Convert.ChangeType turns the provider value into T, e.g. count(*) arrives as
                // Int64 and becomes int for ExecuteScalarAsync<int>. A value that cannot convert
                // throws into the catch below.
                return (T)Convert.ChangeType(val, typeof(T));
            } catch( Exception ex )
            {
                GLogger.Exception( ex.ToString() );
                return default(T);
            }
        }

        /// <summary>
        /// 执行可查询SQL, 带参数
        /// </summary>
        /// <typeparam name="T">结果类型</typeparam>
        /// <param name="conn">数据库连接</param>
        /// <param name="cmdText">执行文本</param>
        /// <param name="parameters">参数</param>
        public static async Task<T> ExecuteScalarAsync<T>( this SQLiteConnection conn, string cmdText, params SQLiteParameter[] parameters )
        {
            try 
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = cmdText;
                // Parameters are added as given; a null array adds none.
                if( parameters != null ) cmd.Parameters.AddRange( parameters );
                var val = await cmd.ExecuteScalarAsync();
                if( val == null ) return default(T);
                return (T)Convert.ChangeType(val, typeof(T));
            } catch( Exception ex )
            {
                GLogger.Exception( ex.ToString() );
                return default(T);
            }
        }

        /// <summary>
        /// 执行非查询SQL
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="cmdText">执行文本</param>
        public static async Task<int> ExecuteNonQueryAsync( this SQLiteConnection conn, string cmdText )
        {
            try 
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = cmdText;
                // Returns the number of rows the statement changed.
                return await cmd.ExecuteNonQueryAsync();
            } catch( Exception ex )
            {
                GLogger.Exception( ex.ToString() );
                // A failure returns 0, the same as a statement that changed no rows.
                return 0;
            }
        }

        /// <summary>
        /// 执行非查询SQL, 带参数
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="cmdText">执行文本</param>
        /// <param name="parameters">参数</param>
        public static async Task<int> ExecuteNonQueryAsync( this SQLiteConnection conn, string cmdText, params SQLiteParameter[] parameters )
        {
            try 
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = cmdText;
                if( parameters != null ) cmd.Parameters.AddRange( parameters );
                return await cmd.ExecuteNonQueryAsync();
            } catch( Exception ex )
            {
                GLogger.Exception( ex.ToString() );
                return 0;
            }
        }

        /// <summary>
        /// 查询, 返回dataReader
        /// </summary>
        /// <param name="conn">连接对象</param>
        /// <param name="cmdText">指令</param>
        /// <returns>结果</returns>
        public static async Task<DbDataReader> ExecuteReaderAsync( this SQLiteConnection conn, string cmdText )
        {
            try 
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = cmdText;
                // On failure null is returned in place of a reader.
                return await cmd.ExecuteReaderAsync();
            } catch( Exception ex )
            {
                GLogger.Exception( ex.ToString() );
                return null;
            }
        }

        /// <summary>
        /// 从DataReader中获取某个字段
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="reader">reader</param>
        /// <param name="name">字段名</param>
        /// <param name="def">默认值</param>
        /// <returns>结果</returns>
        public static T GetValue<T>( this DbDataReader reader, string name, T def = default(T) )
        {
            try 
            {
                // A column name missing from the result throws, and the catch returns def.
                var val = reader[name];
                // NULL columns arrive as DBNull and map to def.
                if( val == null || val is DBNull ) return def;
                // A value already of type T is cast directly, skipping conversion.
                if( val is T ) return (T)val;
                // Otherwise the value is converted, e.g. Int64 to int. A failed conversion also
                // ends in def.
                return (T)Convert.ChangeType( val, typeof(T) );
            } catch {
                return def;
            }
        }
    }
}
