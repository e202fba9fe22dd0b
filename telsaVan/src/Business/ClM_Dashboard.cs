/*
 * Collects the figures and identifiers shown on the dashboard and carries out its maintenance
 * actions. It reads device, user, buffer and photo counts from the database, asks the remote
 * server whether the subscription is active, and builds a host:port / license-key text from the
 * hosting executable's configuration file. It also empties the data buffer table. Every method is
 * static and stands alone, with no shared state and no required call order. Each database method
 * opens its own SqlConnection from Cl_Common.GetConnectionString. Errors go to the caller as
 * exceptions; the subscription check also raises one when the server reports an error or sends an
 * empty reply.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using telsaVan.Entity;
using telsaVan.Utilities;
using System.Configuration;
using System.Text.RegularExpressions;

namespace telsaVan.Business
{
    /// <summary>
    /// Model widoku dashboadu
    /// </summary>
    class ClM_Dashboard : Cl_Common
    {
        #region internal methods

        /// <summary>
        /// Metoda służy do czyszczenia bufora danych
        /// </summary>
        /// <returns>Wynik wykonania polecenia sql</returns>
        internal static int ClearBuffer()
        {
            // Deletes every row of the buffer table in one statement. The connection is opened
            // here and closed in the finally block whether the delete succeeds or throws.
            using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
            {
                try
                {
                    vlConnection.Open();
                    SqlCommand vlCommand = new SqlCommand("delete from tb_mob_databuffer");
                    vlCommand.Connection = vlConnection;
                    vlCommand.CommandType = System.Data.CommandType.Text;
                    using (vlCommand)
                    {
                        // ExecuteNonQuery returns the number of rows deleted, and that count is
                        // the method's result. It is 0 when the buffer was already empty.
                        return vlCommand.ExecuteNonQuery();
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    vlConnection.Close();
                    vlConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Metoda służy do sprawdzania na serwerze statusu subskrypcji
        /// </summary>
        /// <returns>true - Gdy aktywna; false - Wpp</returns>
        internal static bool SubscriptionStatusGet()
        {
            Hashtable vrlData = new Hashtable();
            // The initial true is never returned as-is: the method either overwrites it with the
            // server's data value or throws.
            bool result = true;

            //{ Dodanie parametrów
            vrlData.Add("deviceID", "SERVICE_APP");
            vrlData.Add("licenseKey", Cl_Common.GetLicenceKey());
            vrlData.Add("method", "checkSubscription");
            vrlData.Add("timestamp", Cl_Common.ConvertDateTimeToLong(DateTime.Now));//}

            // The request is a key-value table of device id, license key, method name and current
            // timestamp. The reply is read as a Hashtable with error, errorMsg and data keys.
            Hashtable vrlResponse = Cl_HttpCommunication.SendMessageToServer(vrlData);

            if (vrlResponse != null)
            {
                // A true error flag turns the server's message into an exception, so a caller
                // cannot tell a server-side refusal from an inactive subscription except by
                // catching.
                if (Convert.ToBoolean(vrlResponse["error"]))
                {
                    throw new Exception(Convert.ToString(vrlResponse["errorMsg"]));

                }
                else
                {
                    // The data entry goes through Convert.ToBoolean, so it must be a boolean or a
                    // string such as "true"/"false". Otherwise a FormatException or
                    // InvalidCastException reaches the caller.
                    result = Convert.ToBoolean(vrlResponse["data"]);
                }

            }
            else
            {
                // A null reply is treated as a failure rather than as an inactive subscription.
                throw new Exception("Otrzymane dane dotyczące subskrypcji były puste.");
            }
            return result;
        }

        /// <summary>
        /// Metoda służy do pobierania informacji dla 
        /// okienka Inforamcje dashbadu
        /// </summary>
        /// <returns>Obiekt ClE_Dashboard</returns>
        internal static ClE_Dashboard GetInformations()
        {
            try
            {
                // Any count whose column comes back as DBNull keeps the entity's default value.
                ClE_Dashboard vlInformations = new ClE_Dashboard();
                using (SqlConnection vlConnection = new SqlConnection(Cl_Common.GetConnectionString()))
                {
                    vlConnection.Open();
                    SqlCommand vlCommand = new SqlCommand("sp_mob_ConfDashboadInformationsGet");
                    vlCommand.Connection = vlConnection;
                    vlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    using (vlCommand)
                    {
                        using (SqlDataReader vlReader = vlCommand.ExecuteReader())
                        {
                            // Every row returned by the procedure is read in turn, so if it
                            // returns more than one row the last non-null value of each column
                            // wins.
                            while (vlReader.Read())
                            {
                                if (vlReader["activeDevice"] != System.DBNull.Value)
                                {
                                    vlInformations.ActiveDevices = Convert.ToInt32(vlReader["activeDevice"]);
                                }
                                if (vlReader["inactiveDevice"] != System.DBNull.Value)
                                {
                                    vlInformations.InActiveDevices = Convert.ToInt32(vlReader["inactiveDevice"]);
                                }
                                if (vlReader["waitingDevice"] != System.DBNull.Value)
                                {
                                    vlInformations.WaitingDevices = Convert.ToInt32(vlReader["waitingDevice"]);
                                }
                                if (vlReader["activeUsers"] != System.DBNull.Value)
                                {
                                    vlInformations.ActiveUsers = Convert.ToInt32(vlReader["activeUsers"]);
                                }
                                if (vlReader["inactiveUsers"] != System.DBNull.Value)
                                {
                                    vlInformations.InActiveUsers = Convert.ToInt32(vlReader["inactiveUsers"]);
                                }
                                if (vlReader["bufferCount"] != System.DBNull.Value)
                                {
                                    vlInformations.BufferCount = Convert.ToInt32(vlReader["bufferCount"]);
                                }
                                if (vlReader["photoSize"] != System.DBNull.Value)
                                {
                                    Int64 vlPhotoSize;
                                    vlPhotoSize = Convert.ToInt64(vlReader["photoSize"]);
                                    // The value is divided by 1048576 (1024 × 1024) and rounded to
                                    // two decimals. For example, 3145728 gives 3.00 and 1000000
                                    // gives 0.95 (0.9537 rounded).
                                    vlInformations.PhotoSize = decimal.Round((decimal)vlPhotoSize / 1048576m, 2);
                                }
                            }
                        }
                    }
                    vlConnection.Close();
                }

                // The version shown is the ProductVersion of an executable in the application's
                // base directory. The path is a plain concatenation, so it depends on
                // BaseDirectory ending with a path separator, which it normally does.
                System.Diagnostics.FileVersionInfo fileVersionInfo =
                System.Diagnostics.FileVersionInfo.GetVersionInfo(AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe");
                string version = fileVersionInfo.ProductVersion;

                vlInformations.Version = version;
                return vlInformations;


            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda służy do uzyskania licencji serwera
        /// </summary>
        /// <returns>Licencja serwera</returns>
        internal static string GetServerLicence()
        {
            string vlResult = "";

            try
            {
                // Opens the hosting executable's own .config file rather than this application's
                // configuration, so both methods here read settings that belong to that program.
                System.Configuration.ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

                System.ServiceModel.Configuration.ServicesSection serviceModel = (System.ServiceModel.Configuration.ServicesSection)config.GetSection("system.serviceModel/services");

                // Only the first service and its first base address are used. An empty services
                // list or base address list throws before anything is returned.
                string address = serviceModel.Services[0].Host.BaseAddresses[0].BaseAddress;

                if (!String.IsNullOrEmpty(address))
                {
                    Regex regexServer = new Regex("//([\\S]*?):");
                    Regex regexPort = new Regex(":(\\d{1,5})/");

                    Match mServer = regexServer.Match(address);
                    if (mServer.Success)
                    {
                        vlResult += mServer.Groups[1];
                    }

                    // The port is matched on the whole address independently of the server match;
                    // when it fails, the colon is still appended and the port part stays empty.
                    mServer = regexPort.Match(address);
                    vlResult += ":";
                    if (mServer.Success)
                    {
                        vlResult += mServer.Groups[1];
                    }
                }

                // The separator is added even when the address was empty, so the result always has
                // the form "host:port / key", with parts possibly blank.
                vlResult += " / ";

                
                AppSettingsSection appSettings = (AppSettingsSection)config.GetSection("appSettings");

                // Protected sections must be unprotected in memory before their settings can be
                // read.
                if (appSettings.SectionInformation.IsProtected)
                {
                    //{ This code decrypts
                    appSettings.SectionInformation.UnprotectSection();
                    // Unprotecting only changes the in-memory Configuration object. Save is not
                    // called on this branch, so the file on disk keeps its protected form.
                    vlResult += Convert.ToString(appSettings.Settings["LicenseKey"].Value);
                }
                else
                {//{ This code encrypts
                    // The key is read before protection and the file is then saved protected, so
                    // the next call takes the other branch. A missing LicenseKey entry makes
                    // Settings return null and throws here.
                    vlResult += Convert.ToString(appSettings.Settings["LicenseKey"].Value);
                    appSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    config.Save();
                }
                    return vlResult;
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
