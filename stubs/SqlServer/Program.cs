// Stand-in for SQL Server: starts the TDS server on 127.0.0.1 and serves until the process ends.
// Arguments: [port] [data folder]; otherwise App.config's Port and DataFolder.
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"]);
            string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["DataFolder"]);
            TdsServer server = new TdsServer(port, dataFolder, ConfigurationManager.AppSettings["Login"], ConfigurationManager.AppSettings["Password"]);
            server.Start();
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + ", data in " + dataFolder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
