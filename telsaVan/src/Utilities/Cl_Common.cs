/*
 * Static helpers used across the application: a visual-tree search, readers for a configuration
 * file in the base directory, error display and logging, and conversion between DateTime and
 * seconds since 1970. The three appSettings readers encrypt that section in the file the first
 * time they find it unencrypted, so later reads take the decrypting branch. DisplayError relies on
 * LogError, which hands the exception to Cl_ErrorLog together with the licence key from
 * ClM_Config.
 */
using System;
using System.Configuration;
using System.ServiceModel.Channels;
using System.Windows;
using System.Windows.Media;
using eltaVio.Utilities;
using telsaVan.Business;
using telsaVan.Entity;
using JSON;

namespace telsaVan.Utilities
{
	public abstract class Cl_Common
	{        
        /// <summary>
        /// Find parent object of control WPF
        /// </summary>
        /// <typeparam name="T">Type od Parent</typeparam>
        /// <param name="vrpChild">Child object</param>
        /// <returns>Parent object</returns>
        public static T FindParent<T>(DependencyObject vrpChild) where T : DependencyObject
        {
            try
            {
                // The search starts at the parent, so the child itself is never returned even when
                // it is a T.
                DependencyObject vrlParent = VisualTreeHelper.GetParent(vrpChild);
                if (vrlParent == null) return null;
                T parent = vrlParent as T;
                // Recursion climbs one level per call. For a Button in a Grid in a Window,
                // FindParent<Window> checks the Grid, recurses, and returns the Window. Reaching
                // the root returns null.
                return parent != null ? parent : FindParent<T>(vrlParent);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda pobiera ciąg połączenia z bazą danych
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString()
        {
            try
            {
                string cstring;
                // Opens the configuration file named here from the application's base directory
                // and takes its connectionStrings section.
                ConnectionStringsSection connStringsSection =
                (ConnectionStringsSection)
                ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap(
                ) { ExeConfigFilename = @AppDomain.CurrentDomain.BaseDirectory + @"inMobilusHostingService.exe.config" },
                ConfigurationUserLevel.None).GetSection("connectionStrings");

                if (connStringsSection.SectionInformation.IsProtected)
                {
                    // Decrypts the section only in the loaded Configuration object. Nothing is
                    // saved, so the file stays encrypted.
                    connStringsSection.SectionInformation.UnprotectSection();
                    // Convert.ToString on the ConnectionStringSettings entry returns its
                    // connection string; a missing entry yields an empty string.
                    cstring = Convert.ToString(connStringsSection.ConnectionStrings["inMobilus.ConnectionString"]);
                }
                else
                {
                    cstring = Convert.ToString(connStringsSection.ConnectionStrings["inMobilus.ConnectionString"]);
                }
                return cstring;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda pobiera Klucz licencji z pliku konfiguracyjnego inMobilus
        /// </summary>
        /// <returns></returns>
        public static string GetLicenceKey()
        {
            try
            {
                string key;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap(
                ) { ExeConfigFilename = @AppDomain.CurrentDomain.BaseDirectory + @"inMobilusHostingService.exe.config" },
                ConfigurationUserLevel.None);

                AppSettingsSection appSettings = (AppSettingsSection)config.GetSection("appSettings");
                if (appSettings.SectionInformation.IsProtected)
                {
                    // As in GetConnectionString, the section is decrypted only in memory and the
                    // file stays protected.
                    appSettings.SectionInformation.UnprotectSection();
                    // A missing LicenseKey entry makes the indexer return null, so reading Value
                    // throws NullReferenceException.
                    key = Convert.ToString(appSettings.Settings["LicenseKey"].Value);
                }
                else
                {
                    key = Convert.ToString(appSettings.Settings["LicenseKey"].Value);
                    // The first read of an unprotected file encrypts appSettings with the DPAPI
                    // provider and saves it back. This needs write access to the file, and a
                    // failed save propagates even though the key was already read.
                    appSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    config.Save();
                }
                return key;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda pobiera rozmiar zdjęci z pliku konfiguracyjnego inMobilus
        /// </summary>
        /// <returns></returns>
        public static int GetPhotoSize()
        {
            try
            {
                int photoSize;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap(
                ) { ExeConfigFilename = @AppDomain.CurrentDomain.BaseDirectory + @"inMobilusHostingService.exe.config" },
                ConfigurationUserLevel.None);

                AppSettingsSection appSettings = (AppSettingsSection)config.GetSection("appSettings");
                if (appSettings.SectionInformation.IsProtected)
                {
                    appSettings.SectionInformation.UnprotectSection();
                    // Convert.ToInt32 parses the text, so "800" gives 800 and non-numeric text
                    // throws FormatException.
                    photoSize = Convert.ToInt32(appSettings.Settings["PhotoSize"].Value);
                }
                else
                {
                    photoSize = Convert.ToInt32(appSettings.Settings["PhotoSize"].Value);
                    // This is the same encrypt-and-save step as in GetLicenceKey, so whichever of
                    // the three readers runs first protects the section for all of them.
                    appSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    config.Save();
                }
                return photoSize;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda pobiera nazwę systemu z pliku konfiguracyjnego inMobilus
        /// </summary>
        /// <returns></returns>
        public static string GetSystem()
        {
            try
            {
                string system = string.Empty;
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap(
                ) { ExeConfigFilename = @AppDomain.CurrentDomain.BaseDirectory + @"inMobilusHostingService.exe.config" },
                ConfigurationUserLevel.None);

                AppSettingsSection appSettings = (AppSettingsSection)config.GetSection("appSettings");
                if (appSettings.SectionInformation.IsProtected)
                {
                    appSettings.SectionInformation.UnprotectSection();
                    system = Convert.ToString(appSettings.Settings["System"].Value);
                }
                else
                {
                    system = Convert.ToString(appSettings.Settings["System"].Value);
                    appSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    config.Save();
                }
                return system;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Logs first, then the finally block shows vrpEx.Message in a modal dialog whether or not
        /// logging fails. ShowDialog blocks until the user closes it.
        /// </summary>
        public static void DisplayError(Exception vrpEx)
        {
            try
            {
                LogError(vrpEx, false);
            }
            catch (Exception ex)
            {
                W_Dialog error = new W_Dialog(E_DialogType.Error, ex.Message, "Błąd " + ex.GetType().Name);
                error.ShowDialog();
            }
            finally
            {
                W_Dialog error = new W_Dialog(E_DialogType.Error, vrpEx.Message, "Błąd");
                error.ShowDialog();
            }
        }

        /// <summary>
        /// Reads the application config only to get the licence key for the report. Any failure,
        /// including one in the config read, is swallowed, so logging does not throw to its caller.
        /// </summary>
        internal static void LogError(Exception vrpEx, bool vrpUnhandled)
        {
            try
            {
                ClE_Config config = new ClE_Config();
                config = ClM_Config.GetApplicationConfig(config);

                Cl_ErrorLog.LogError(vrpEx, vrpUnhandled, config.LicenseKey);
            }
            catch
            { }
        }

        public static long ConvertDateTimeToLong(DateTime vrpDateTime)
        {
            // The epoch has Unspecified kind and subtraction ignores Kind, so the result counts
            // seconds of the clock value as given. For example, 1970-01-02 00:00 gives 86400, and
            // fractional seconds are rounded by Convert.ToInt64.
            DateTime vrlDateTime = new DateTime(1970, 1, 1);
            return Convert.ToInt64((vrpDateTime - vrlDateTime).TotalSeconds);
        }

        public static DateTime ConvertLongToDateTime(long vrpLongDate)
        {
            // The input is read as seconds after midnight UTC on 1970-01-01 and returned in local
            // time. For example, 86400 gives 1970-01-02 00:00 UTC, shifted by the local offset.
            System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(Convert.ToDouble(vrpLongDate));
            
            return dateTime.ToLocalTime();
        }


	}
}
