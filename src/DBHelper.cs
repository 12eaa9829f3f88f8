/*
 * Turns the encrypted database settings into SQL Server connection strings for the master catalog,
 * and tests whether a given server, user and password can log in to master.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace BridaVio
{
    public static class DBHelper
    {
        /// <summary>
        /// DBConfig 保存数据库设置的位置，接在工作目录之后
        /// </summary>
        public const string SettingsPath = "\\..\\DataBase.dat";

        /// <summary>
        /// DBConfig 保存的设置：Data Source、User ID、Password；尚未保存时为空
        /// </summary>
        public static Dictionary<string, string> SavedSettings()
        {
            // Because the path starts with a separator and "..", the file lies in the parent of
            // the working directory. A missing file decrypts to an empty string, which splits into
            // an empty dictionary; Program.Main checks for that Count of zero.
            return EncryptHelper.DecryptSplit(EncryptHelper.Decrypt(Directory.GetCurrentDirectory() + SettingsPath));
        }

        public static string MasterConnectionString()
        {
            Dictionary<string, string> settings = SavedSettings();
            // The indexers throw KeyNotFoundException where any of the three keys is absent, for
            // example when nothing has been saved yet.
            return BuildConnectionString(settings["Data Source"], "master", settings["User ID"], settings["Password"], 30);
        }

        public static string BuildConnectionString(string server, string database, string user, string password, int timeout)
        {
            // For example, server ".", database "master", user "sa", password "p" and timeout 30
            // give "Data Source=.;Initial Catalog=master;User ID=sa;Password=p;Connect
            // Timeout=30".
            return string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout={4}", server, database, user, password, timeout);
        }

        /// <summary>
        /// 测试能否连接 master
        /// </summary>
        public static bool OpenConnection(string server, string user, string password)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(BuildConnectionString(server, "master", user, password, 30)))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (SqlException)
            {
                // Only SqlException is turned into false. Other exceptions still propagate, such
                // as the ArgumentException from a malformed connection string.
                return false;
            }
        }
    }
}
