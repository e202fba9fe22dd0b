using System;
using System.IO;
using System.Linq;
using SqlServerStandIn;
using telsaVan;
using telsaVan.Entity;
using Xunit;

namespace telsaVan.Tests
{
    /// <summary>
    /// The configuration screen (UC_Config) saves through ClM_Config into the service's
    /// inMobilusHostingService.exe.config; the server (010 Cl_Config, through inMobilus' settings) reads it back.
    /// </summary>
    [Collection("telsaVan config")]
    public class ConfigRoundTripTests : IDisposable
    {
        // The panel joins BaseDirectory and the file name, the server uses Path.Combine: one file where
        // BaseDirectory ends with a separator (Windows), two under this test host.
        private readonly string mstr_Config = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
        private readonly string mstr_ServerConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe.config");
        private readonly string mstr_Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe");

        public void Dispose()
        {
            File.Delete(mstr_Config);
            File.Delete(mstr_ServerConfig);
            File.Delete(mstr_Exe);
        }

        [Fact]
        public void ConfigurationSavedByThePanelIsReadByTheServer()
        {
            using (TdsServer lcs_Server = new TdsServer(null))
            {
                lcs_Server.Start();
                // The shipped configuration (008 App.config), with this test's own RC4 key.
                File.WriteAllText(mstr_Config, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shipped.exe.config"))
                    .Replace("key=\"RC4Key\" value=\"\"", "key=\"RC4Key\" value=\"klucz-testu\""));
                File.Copy(typeof(ClM_Config).Assembly.Location, mstr_Exe, true);

                ClM_Config.SetConfiguration(new ClE_Config
                {
                    ConnectionString = lcs_Server.ConnectionString, LicenseKey = "", Address = "127.0.0.1", Port = "8734",
                    SferaUser = "Szef", SferaPassword = "haslo", PhotoSize = "5", System = "Nexo", Accuracy = "2",
                    MoreThanOneDocInBuffer = false
                });
                if (mstr_Config != mstr_ServerConfig)
                    File.Copy(mstr_Config, mstr_ServerConfig, true);

                Assert.Equal(250, inMobilusServer.inMobilus.PacketSize);
                Assert.Equal("Nexo", inMobilusServer.inMobilus.ERPSystem);
                Assert.Equal("Szef", inMobilusServer.inMobilus.SferaUser);
                Assert.Equal("haslo", inMobilusServer.inMobilus.SferaPass);
                Assert.Equal(5, inMobilusServer.inMobilus.PhotoSize);
                Assert.Equal(2, inMobilusServer.inMobilus.Accuracy);
                Assert.Equal("klucz-testu", inMobilusServer.inMobilus.RC4Key);
                Assert.Contains("Data Source=" + new System.Data.SqlClient.SqlConnectionStringBuilder(lcs_Server.ConnectionString).DataSource + ";",
                    inMobilusServer.inMobilus.ConnectionString);
                Assert.Contains("baseAddress=\"http://127.0.0.1:8734/\"", File.ReadAllText(mstr_Config));
                // The screen saves the box as True/False, which 006 getUserParameters reads back.
                Assert.Contains("@buffDocNum=False", lcs_Server.Calls.Single(x => x.StartsWith("sp_mob_ConfSaveProfiling")));
            }
        }
    }
}
