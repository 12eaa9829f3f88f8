/*
 * Checks the services that the shared fixture started: the raw Verification reply, and the
 * registry values and log line written at startup. It also checks that the Guid key survives a
 * restart.
 */
using System.Configuration;
using BridaVio.Utils;
using Xunit;

namespace BridaVio.Tests
{
    [Collection("services")]
    public class StartTests
    {
        private readonly ServicesFixture services;

        public StartTests(ServicesFixture services)
        {
            this.services = services;
        }

        [Fact]
        public void VerificationAnswersTheConstant()
        {
            // PostRaw is used so the exact body text is compared, not a parsed object.
            var response = services.PostRaw("QueryService/Verification", "{}");
            Assert.Equal("{\"VerificationStr\":\"HHCalmebex\"}", response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void StartRecordsTheKeysLogsAndKeepsTheGuid()
        {
            Assert.Equal(ConfigurationManager.AppSettings["ServerAddress"], RegistryKeyHelper.ReadRegeditKey(RegistryKeyHelper.ServerAddressKey));
            Assert.Equal(typeof(Program).Assembly.GetName().Version.ToString(), RegistryKeyHelper.ReadRegeditKey(RegistryKeyHelper.Version));
            string guid = RegistryKeyHelper.ReadRegeditKey(RegistryKeyHelper.GuidKey);
            // After the restart, the log's last line comes from this start.
            services.Restart();
            Assert.EndsWith(" Program : 服务已启动：" + ConfigurationManager.AppSettings["ServerAddress"], ServicesFixture.TodaysLog().TrimEnd());
            // A restart must reuse the stored Guid rather than write a new one.
            Assert.Equal(guid, RegistryKeyHelper.ReadRegeditKey(RegistryKeyHelper.GuidKey));
        }
    }
}
