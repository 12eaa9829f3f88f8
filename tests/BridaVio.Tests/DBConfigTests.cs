/*
 * Tests the database login dialog against the fixture's SQL server. A wrong password must not open
 * a connection. A good login, typed into the form's private text boxes and submitted, must set
 * DBConfig.config, hide the form and be written to the settings file.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BridaVio.Tests
{
    [Collection("services")]
    public class DBConfigTests
    {
        private readonly ServicesFixture services;

        public DBConfigTests(ServicesFixture services)
        {
            this.services = services;
        }

        /// <summary>
        /// Reads a private instance field of the form by name; a misspelt name makes GetField
        /// return null and the call throw NullReferenceException.
        /// </summary>
        private static T Control<T>(DBConfig form, string name)
        {
            return (T)typeof(DBConfig).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void AFailingLoginDoesNotOpen()
        {
            Assert.False(DBHelper.OpenConnection(services.SqlAddress, "sa", "wrong"));
        }

        [Fact]
        public void AGoodLoginIsSavedAndClosesTheDialog()
        {
            // Removes settings left by earlier runs so the values read back below come from this
            // click; File.Delete raises no error for a missing file.
            File.Delete(Directory.GetCurrentDirectory() + DBHelper.SettingsPath);
            // Reset first, so the true asserted below proves this click set it.
            DBConfig.config = false;
            using (DBConfig form = new DBConfig())
            {
                form.Show();
                Control<TextBox>(form, "textBoxServer").Text = services.SqlAddress;
                Control<TextBox>(form, "textBoxPaw").Text = ServicesFixture.Password;
                Control<Button>(form, "btnEncrypt").PerformClick();
                Assert.True(DBConfig.config);
                Assert.False(form.Visible);
            }
            Assert.Equal(services.SqlAddress, DBHelper.SavedSettings()["Data Source"]);
            Assert.Equal(ServicesFixture.Password, DBHelper.SavedSettings()["Password"]);
        }
    }
}
