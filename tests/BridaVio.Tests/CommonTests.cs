/*
 * Checks that Common.GraspDBHelperFormAppID gives AppID app1 a connection string naming catalog
 * shopdb, and that an AppID bound to no account set throws an Exception with that fixed message.
 */
using System;
using Xunit;

namespace BridaVio.Tests
{
    [Collection("services")]
    public class CommonTests
    {
        public CommonTests(ServicesFixture services)
        {
        }

        [Fact]
        public void AnAppIdRoutesToItsAccountSetAndAnUnknownOneThrows()
        {
            using (GraspDBHelper db = Common.GraspDBHelperFormAppID("app1"))
                Assert.Contains(";Initial Catalog=shopdb;", db.ConnectionString);
            Assert.Equal("该AppID未绑定账套!", Assert.Throws<Exception>(() => Common.GraspDBHelperFormAppID("app-none")).Message);
        }
    }
}
