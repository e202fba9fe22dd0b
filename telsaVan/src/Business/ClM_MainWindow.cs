/*
 * Checks that the hosting service's configuration file, found in this application's base
 * directory, can actually be used: ValidateConfig opens it as a mapped configuration, reads its
 * WCF services section, test-opens the named connection string and reads two app settings, and
 * turns any failure into a logged false result.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace telsaVan.Business
{
    class ClM_MainWindow : Utilities.Cl_Common
    {
        /// <summary>
        /// Returns true only when the service's config file opens, declares at least one WCF
        /// service, has a non-empty inMobilus.ConnectionString that opens a connection, and has
        /// LicenseKey parseable as Int64 and a System app setting. Any exception is logged and
        /// gives false.
        /// </summary>
        internal static bool ValidateConfig()
        {
            // Stays false unless every step below completes; the early returns for an empty
            // connection string also give false without logging.
            bool vlpFlag = false;

            try
            {
                ExeConfigurationFileMap vlpFileMap = new ExeConfigurationFileMap();
                // The file name is appended directly to the base directory, so the service
                // configuration must be in the same folder as this executable.
                vlpFileMap.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
                Configuration vlpConfig = ConfigurationManager.OpenMappedExeConfiguration(vlpFileMap, ConfigurationUserLevel.None);

                var vlpSection = vlpConfig.GetSection("system.serviceModel/services");

                System.ServiceModel.Configuration.ServicesSection vlpServiceSection = (System.ServiceModel.Configuration.ServicesSection)vlpSection;
                // Indexing entry 0 throws when no service is declared, and the catch turns that
                // into false.
                System.ServiceModel.Configuration.ServiceElement vlpServiceElement = vlpServiceSection.Services[0];
                var vlpHost = vlpServiceElement.Host;

                ConnectionStringsSection vlpConnectionSection = (ConnectionStringsSection)vlpConfig.GetSection("connectionStrings");

                // An encrypted section is decrypted in memory before it is read, and both branches
                // then run the same check. This method never calls Save, so the file on disk stays
                // as it was.
                if (vlpConnectionSection.SectionInformation.IsProtected)
                {
                    vlpConnectionSection.SectionInformation.UnprotectSection();
                    
                    // Convert.ToString on a ConnectionStringSettings gives its connection string.
                    // A missing entry is null, which Convert.ToString turns into an empty string,
                    // so both cases return false.
                    string vlpCnString = Convert.ToString(vlpConnectionSection.ConnectionStrings["inMobilus.ConnectionString"]);

                    if (String.IsNullOrEmpty(vlpCnString))
                        return false;

                    using (SqlConnection vlpSql = new SqlConnection(vlpCnString))
                    {
                        // Opening and at once closing the connection proves that the server is
                        // reachable and the credentials work; a failure throws into the catch.
                        vlpSql.Open();
                        vlpSql.Close();
                    }
                }
                else
                {
                    string vlpCnString = Convert.ToString(vlpConnectionSection.ConnectionStrings["inMobilus.ConnectionString"]);

                    if (String.IsNullOrEmpty(vlpCnString))
                        return false;

                    using (SqlConnection vlpSql = new SqlConnection(vlpCnString))
                    {
                        vlpSql.Open();
                        vlpSql.Close();
                    }
                }

                AppSettingsSection vlpAppSettingSection = (AppSettingsSection)vlpConfig.GetSection("appSettings");

                if (vlpAppSettingSection.SectionInformation.IsProtected)
                {
                    vlpAppSettingSection.SectionInformation.UnprotectSection();

                    // A non-numeric LicenseKey makes Convert.ToInt64 throw, and a missing key or
                    // System entry makes Settings[...] null so that .Value throws; either way the
                    // result is false. The values are read only to prove they exist and parse.
                    long vlpLicense = Convert.ToInt64(vlpAppSettingSection.Settings["LicenseKey"].Value);
                    string vlpUser = Convert.ToString(vlpAppSettingSection.Settings["System"].Value);
                }
                else
                {
                    long vlpLicense = Convert.ToInt64(vlpAppSettingSection.Settings["LicenseKey"].Value);
                    string vlpUser = Convert.ToString(vlpAppSettingSection.Settings["System"].Value);
                }

                vlpFlag = true;
            }
            catch (Exception vlpEx)
            {
                // The exception is logged through the inherited LogError and not rethrown, so
                // callers see only false.
                LogError(vlpEx, false);
                vlpFlag = false;
            }

            return vlpFlag;
        }
    }
}
