// Stand-in for the cloud web API: starts it and serves until the process ends.
// Argument: [prefix]; otherwise App.config's Prefix.
using System;
using System.Configuration;
using System.Threading;

namespace WebApiStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            WebApiServer server = new WebApiServer(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Prefix"]);
            server.Start();
            Console.WriteLine("Cloud web API stand-in at " + server.Prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
