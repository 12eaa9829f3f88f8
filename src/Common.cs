/*
 * Resolves a tenant database connection from one of three keys: card id, user name or app id. Each
 * lookup queries a mapping table through a default GraspDBHelper and reads the dbname column of
 * the matching row. It then rebuilds the default connection string with that name in place of the
 * master catalog and returns a new GraspDBHelper built on the result. All three methods share the
 * same rewrite loop and the same quote-doubling helper. A key with no mapping row raises an
 * exception rather than returning null.
 */
using BridaVio.Utils;
using System;

namespace BridaVio
{
    public static class Common
    {
        /// <summary>
        /// 根据CardId获取连接
        /// </summary>
        /// <param name="CardId"></param>
        /// <returns></returns>
        public static GraspDBHelper GraspDBHelperFormCardId(String CardId)
        { 
            GraspDBHelper dbHelper = new GraspDBHelper();
            // Quotes in the key are doubled before it is spliced into the literal, so a key such
            // as a'b is sent as 'a''b'.
            String sql = string.Format("SELECT * FROM dbo.WxPublicDBFormCardId WHERE CardId='{0}'", EscapeSql(CardId));
            System.Data.DataTable dt = dbHelper.ExecuteDataTable(sql);
            // An unknown card is logged under the method name and then thrown, so the caller never
            // gets a helper for it.
            if (dt.Rows.Count == 0)
            {
                Log.WriteLog("GraspDBHelperFormCardId", "未找到相关信息，CardId：" + CardId);
                throw new Exception("未找到相关信息，CardId：" + CardId);
            }
            // If several rows match, only the first one is read.
            string dbname = dt.Rows[0]["dbname"].ToString();
            string connectionString = "";
            string[] temps = dbHelper.ConnectionString.Split(';');
            // With fewer than four segments nothing is copied, and an empty connection string is
            // passed on.
            if (temps.Length>=4)
            {
                for(int i=0;i<temps.Length;i++)
                {
                    // The comparison is exact and case-sensitive, so a segment with other casing
                    // or spaces is copied unchanged and the catalog stays as is. Example: "Data
                    // Source=s;Initial Catalog=master;User ID=u;Password=p" with dbname shop1
                    // becomes "Data Source=s;Initial Catalog=shop1;User ID=u;Password=p;".
                    if (temps[i] != "Initial Catalog=master")
                        connectionString = connectionString + temps[i] + ";";
                    else
                        connectionString = connectionString + string.Format("Initial Catalog={0};",dbname);
                }
            }
            return new GraspDBHelper(connectionString,true);
        }

        /// <summary>
        /// 根据UserName获取连接
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns></returns>
        public static GraspDBHelper GraspDBHelperFormUserName(String UserName)
        {
            GraspDBHelper dbHelper = new GraspDBHelper();
            // Same lookup and rewrite as the card-id path, but keyed on the username column of
            // dbo.WxPublicDB.
            String sql = string.Format("SELECT * FROM dbo.WxPublicDB WHERE username='{0}'", EscapeSql(UserName));
            System.Data.DataTable dt = dbHelper.ExecuteDataTable(sql);
            if (dt.Rows.Count == 0)
            {
                Log.WriteLog("GraspDBHelperFormUserName", "未找到相关信息，UserName：" + UserName);
                throw new Exception("未找到相关信息，UserName：" + UserName);
            }
            string dbname = dt.Rows[0]["dbname"].ToString();
            string connectionString = "";
            string[] temps = dbHelper.ConnectionString.Split(';');
            if (temps.Length >= 4)
            {
                for (int i = 0; i < temps.Length; i++)
                {
                    if (temps[i] != "Initial Catalog=master")
                        connectionString = connectionString + temps[i] + ";";
                    else
                        connectionString = connectionString + string.Format("Initial Catalog={0};", dbname);
                }
            }
            return new GraspDBHelper(connectionString,true);
        }

        /// <summary>
        /// 根据AppID获取连接
        /// </summary>
        /// <param name="AppID"></param>
        /// <returns></returns>
        public static GraspDBHelper GraspDBHelperFormAppID(String AppID)
        {
            GraspDBHelper dbHelper = new GraspDBHelper();
            String sql = string.Format("SELECT * FROM dbo.WxPublicDB WHERE AppID='{0}'", EscapeSql(AppID));
            System.Data.DataTable dt = dbHelper.ExecuteDataTable(sql);
            // Unlike the other two lookups, a missing AppID mapping is thrown without writing a
            // log entry.
            if (dt.Rows.Count == 0)
            {
                throw new Exception("该AppID未绑定账套!");
            }
            string dbname = dt.Rows[0]["dbname"].ToString();
            string connectionString = "";
            string[] temps = dbHelper.ConnectionString.Split(';');
            if (temps.Length >= 4)
            {
                for (int i = 0; i < temps.Length; i++)
                {
                    if (temps[i] != "Initial Catalog=master")
                        connectionString = connectionString + temps[i] + ";";
                    else
                        connectionString = connectionString + string.Format("Initial Catalog={0};", dbname);
                }
            }
            return new GraspDBHelper(connectionString,true);
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside a SQL string literal. Null passes
        /// through as null, and string.Format renders it as nothing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
