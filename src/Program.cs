/*
 * Console entry point. It makes sure database settings exist, then hosts four web services under
 * one configured base address until Enter is pressed, and records the address, the assembly
 * version and a Guid through RegistryKeyHelper. The DBConfig form appears only when no settings
 * are saved, and Main ends without starting anything if the form's static config flag is false
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.ServiceModel.Web;
using System.Windows.Forms;
using BridaVio.Utils;
using BridaVio.WCF.Service;

namespace BridaVio
{
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the DBConfig form.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // 尚未保存数据库设置时先配置
            if (DBHelper.SavedSettings().Count == 0)
            {
                // Run blocks until the form closes; only then is the static config flag read.
                Application.Run(new DBConfig());
                if (!DBConfig.config)
                    return;
            }
            List<WebServiceHost> hosts = Start();
            foreach (WebServiceHost host in hosts)
                Console.WriteLine(host.BaseAddresses[0]);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            foreach (WebServiceHost host in hosts)
                host.Close();
        }

        /// <summary>
        /// 在 ServerAddress 下打开四个服务，并在注册表记录 ServerAddress、Version 和 Guid
        /// </summary>
        public static List<WebServiceHost> Start()
        {
            string serverAddress = ConfigurationManager.AppSettings["ServerAddress"];
            List<WebServiceHost> hosts = new List<WebServiceHost>();
            foreach (Type service in new[] { typeof(QueryService), typeof(MessageService), typeof(ManagementService), typeof(ManagerCardService) })
            {
                // ServerAddress is concatenated as it stands, so it must end with '/'. A base
                // ending in "/svc/" gives "/svc/QueryService/", while one ending in "/svc" gives
                // "/svcQueryService/".
                WebServiceHost host = new WebServiceHost(service, new Uri(serverAddress + service.Name + "/"));
                host.Open();
                hosts.Add(host);
            }
            // These calls run only after all four hosts have opened; a host that throws on Open
            // stops Start before any of them.
            RegistryKeyHelper.CreateRegeditItem();
            RegistryKeyHelper.CreateRegeditKey(RegistryKeyHelper.ServerAddressKey, serverAddress);
            RegistryKeyHelper.CreateRegeditKey(RegistryKeyHelper.Version, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // The Guid is written only where IsRegeditKeyExist reports it absent, while the
            // address and version are written on every start.
            if (!RegistryKeyHelper.IsRegeditKeyExist(RegistryKeyHelper.GuidKey))
                RegistryKeyHelper.CreateRegeditKey(RegistryKeyHelper.GuidKey, Guid.NewGuid().ToString());
            Log.WriteLog("Program", "服务已启动：" + serverAddress, false);
            return hosts;
        }
    }
}
