/*
 * Brings up a local SQL server in a fresh temporary folder and a web API server, saves the
 * encrypted database settings, and seeds the master catalog and the "shopdb" account set before
 * Program.Start opens the service hosts. The order matters: the settings and rows must exist
 * before the hosts start, so the services see them at startup. Tests in the "services" collection
 * share one instance, with parallel runs turned off for the whole assembly. Exec, Post and PostRaw
 * give those tests direct database access and HTTP calls, and Dispose tears everything down in
 * reverse order.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.ServiceModel.Web;
using System.Text;
using Newtonsoft.Json.Linq;
using SqlServerStandIn;
using WebApiStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaVio.Tests
{
    /// <summary>
    /// The two stand-ins, the database settings saved as DBConfig saves them, the account set
    /// "shopdb" of the user "shop" and the WeChat card "wxcard1", and the services as Program
    /// opens them.
    /// </summary>
    public class ServicesFixture : IDisposable
    {
        public const string Password = "pw-test";
        public readonly TdsServer Sql;
        public readonly WebApiServer WebApi;
        public string SqlAddress { get { return "127.0.0.1," + Sql.Port; } }
        private List<WebServiceHost> hosts;
        private readonly HttpClient http = new HttpClient();

        public ServicesFixture()
        {
            // The new Guid gives every run its own data folder, so earlier runs leave nothing
            // behind.
            Sql = new TdsServer(0, Path.Combine(Path.GetTempPath(), "bridavio-tests-" + Guid.NewGuid().ToString("N")), "sa", Password);
            Sql.Start();
            WebApi = new WebApiServer(ConfigurationManager.AppSettings["WebApiUrl"]);
            WebApi.Start();
            // The fixture fails to build if the settings cannot be written, since every later step
            // depends on them.
            Assert.True(EncryptHelper.encrypt(DBHelper.SettingsPath, SqlAddress, "sa", Password));
            // The database must exist before the shopdb inserts below, and the master rows map
            // user "shop" and card "wxcard1" to it.
            Exec("master", "CREATE DATABASE shopdb");
            Exec("master", "INSERT INTO WxPublicDB (username, AppID, dbname) VALUES ('shop', 'app1', 'shopdb')");
            Exec("master", "INSERT INTO WxPublicDBFormCardId (CardId, dbname) VALUES ('wxcard1', 'shopdb')");
            Exec("shopdb", "INSERT INTO VIPCardTypes (CardTypeID, CardTypeName, Discount, AutoDiscount) VALUES (1, '金卡', 95, 0)");
            Exec("shopdb", "INSERT INTO WxPublicCardBind (CardID, CardTypeID) VALUES ('wxcard1', 1)");
            Exec("shopdb", "INSERT INTO WxPublicCardType (CardID, Passed, brandname, title) VALUES ('wxcard1', 0, '品牌', '金卡会员')");
            // Runs last so the services start against seeded data.
            hosts = Program.Start();
        }

        public void Restart()
        {
            // Closes the running hosts first, then opens a new set from Program.Start.
            hosts.ForEach(h => h.Close());
            hosts = Program.Start();
        }

        public DataTable Exec(string catalog, string sql)
        {
            DataTable dt = new DataTable();
            // Opens a new connection for each call and disposes it once the table has been filled.
            using (SqlConnection connection = new SqlConnection(DBHelper.BuildConnectionString(SqlAddress, catalog, "sa", Password, 5)))
                new SqlDataAdapter(sql, connection).Fill(dt);
            return dt;
        }

        /// <summary>POSTs JSON to a service operation, e.g. "QueryService/GetInfo".</summary>
        public HttpResponseMessage PostRaw(string operation, string json)
        {
            // The operation is appended directly to ServerAddress, so that setting must end with
            // the path separator, and the call blocks on Result.
            return http.PostAsync(ConfigurationManager.AppSettings["ServerAddress"] + operation, new StringContent(json, Encoding.UTF8, "application/json")).Result;
        }

        public JObject Post(string operation, string json)
        {
            HttpResponseMessage response = PostRaw(operation, json);
            string body = response.Content.ReadAsStringAsync().Result;
            // The body is passed as the failure message, so a failed call shows what the service
            // returned.
            Assert.True(response.IsSuccessStatusCode, body);
            // An empty body gives null instead of a parse error.
            return body.Length == 0 ? null : JObject.Parse(body);
        }

        public static string TodaysLog()
        {
            // Each day has its own log, named by date in yyyy-MM-dd form, in the Logs folder under
            // the startup path.
            return File.ReadAllText(System.Windows.Forms.Application.StartupPath + "/Logs/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        }

        public void Dispose()
        {
            // Hosts close before the servers they depend on stop.
            hosts.ForEach(h => h.Close());
            WebApi.Stop();
            Sql.Stop();
        }
    }

    [CollectionDefinition("services")]
    public class ServicesCollection : ICollectionFixture<ServicesFixture>
    {
    }
}
