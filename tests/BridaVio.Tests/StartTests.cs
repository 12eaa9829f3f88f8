using System;
using System.Configuration;
using Xunit;

namespace BridaVio.Tests
{
    public class StartTests
    {
        [Fact]
        public void Probe()
        {
            Console.WriteLine("cfg=" + ConfigurationManager.AppSettings["ServerAddress"] + " cwd=" + System.IO.Directory.GetCurrentDirectory() + " sp=" + System.Windows.Forms.Application.StartupPath);
            var hosts = Program.Start();
            using (var c = new System.Net.WebClient())
            {
                c.Headers["Content-Type"] = "application/json";
                Console.WriteLine(c.UploadString(ConfigurationManager.AppSettings["ServerAddress"] + "QueryService/Verification", "{}"));
            }
            Assert.True(false, "probe");
        }
    }
}
