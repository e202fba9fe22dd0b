/*
 * Loads and saves the hosting service's settings, which live partly in a mapped .exe.config file
 * beside the running executable (connection string, appSettings, WCF base address) and partly in
 * database parameter rows, and runs SQL script files against that database. GetConfiguration reads
 * the connection string first and goes on only when it is non-empty: appSettings and base address,
 * then a probe connection, then the profiling rows; a SqlException clears ConnectionString and
 * shows an error dialog. SetConfiguration writes in the same order, ends with a stored procedure
 * call, and then opens the shared Cl_Connection. The connectionStrings and appSettings sections
 * are encrypted whenever vrcCanProtect is true.
 */
using System;
using System.Configuration;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Windows.Controls;
using telsaVan.Entity;
using elmeTia.Utilities;
using telsaVan.Utilities;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Text.RegularExpressions;

namespace telsaVan
{
    /// <summary>
    /// Every member is static, and each call opens the config file or a SqlConnection afresh, so
    /// calls may come in any order. The only state left behind is in Cl_Connection, which
    /// InitializeConnection sets.
    /// </summary>
    internal class ClM_Config
    {
        /// <summary>
        /// DPAPI (DataProtectionConfigurationProvider) exists only on Windows: under Mono the
        /// sections stay plain and a section only read is not saved back, as in the server's Cl_Config.
        /// </summary>
        private static readonly bool vrcCanProtect = Type.GetType("Mono.Runtime") == null;

        /// <summary>
        /// The appSettings keys SaveApplicationConfig writes.
        /// </summary>
        private static readonly string[] vrcAppSettingsKeys = { "PacketSize", "LicenseKey", "PhotoSize", "SferaUser", "SferaPass", "System", "Accuracy" };

        /// <summary>
        /// Builds a fresh ClE_Config from the config file and the database. The returned object is
        /// never null. If ConnectionString is empty on return, either the file held no entry or the
        /// database could not be reached, and callers can test it to ask the user again. Exceptions
        /// other than SqlException, such as an unreadable config file, reach the caller unchanged
        /// through the rethrow.
        /// </summary>
        internal static ClE_Config GetConfiguration()
        {
            try
            {
                ClE_Config vrlConfig = new ClE_Config();

                // The connection string is read first because every later step depends on it. With
                // no entry, the method returns a config that holds only an empty ConnectionString,
                // and appSettings and the service address are never read.
                vrlConfig = GetConnectionString(vrlConfig);

                if (!string.IsNullOrEmpty(vrlConfig.ConnectionString))
                {
                    // Both calls only read the file. They run before the probe, so their values
                    // are still returned when the database cannot be reached.
                    vrlConfig = GetApplicationConfig(vrlConfig);
                    vrlConfig = GetServiceConfig(vrlConfig);

                    try
                    {
                        // Opening and closing a throwaway connection only checks that the server
                        // can be reached before GetProfiling, which opens its own connection. A
                        // connection string that is malformed rather than unreachable makes the
                        // SqlConnection constructor throw ArgumentException, which is not caught
                        // below and propagates.
                        using (SqlConnection vrlConnection = new SqlConnection(vrlConfig.ConnectionString))
                        {
                            vrlConnection.Open();
                            vrlConnection.Close();
                        }
                        // GetProfiling sits inside the same try, so a SqlException from its query
                        // is also handled below by clearing ConnectionString, even though the
                        // probe succeeded.
                        vrlConfig = GetProfiling(vrlConfig);
                    }
                    catch (SqlException)
                    {
                        // The cleared string is the signal back to the caller, while fields
                        // already filled from appSettings and the base address stay set. The
                        // dialog is modal and blocks until the user closes it.
                        vrlConfig.ConnectionString = string.Empty;
                        W_Dialog vrlD = new W_Dialog(E_DialogType.Error, "Połączenie z bazą danych nie mogło zostać zrealizowane. Proszę ponownie wprowadzić dane połączenia.", "Błąd połaczenia SQL");
                        vrlD.ShowDialog();
                    }
                }
                return vrlConfig;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the same sequence as the parameterless overload, but for a config the caller has
        /// already filled, such as values typed into a form. The connection string comes from
        /// vrpConfiguration instead of the file. GetApplicationConfig only fills empty fields, so
        /// values the caller set win over those in appSettings. The same object is updated and
        /// returned.
        /// </summary>
        internal static ClE_Config GetConfiguration(ClE_Config vrpConfiguration)
        {
            try
            {                
                // An empty string skips everything, and the object comes back unchanged without
                // any file access.
                if (!string.IsNullOrEmpty(vrpConfiguration.ConnectionString))
                {
                    vrpConfiguration = GetApplicationConfig(vrpConfiguration);
                    vrpConfiguration = GetServiceConfig(vrpConfiguration);

                    try
                    {
                        using (SqlConnection vrlConnection = new SqlConnection(vrpConfiguration.ConnectionString))
                        {
                            vrlConnection.Open();
                            vrlConnection.Close();
                        }
                        vrpConfiguration = GetProfiling(vrpConfiguration);
                    }
                    catch (SqlException)
                    {
                        vrpConfiguration.ConnectionString = string.Empty;
                        W_Dialog vrlD = new W_Dialog(E_DialogType.Error, "Połączenie z bazą danych nie mogło zostać zrealizowane. Proszę ponownie wprowadzić dane połączenia.", "Błąd połaczenia SQL");
                        vrlD.ShowDialog();
                    }
                }
                return vrpConfiguration;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the inMobilus.ConnectionString entry into vrpConfig.ConnectionString.
        /// Convert.ToString on a ConnectionStringSettings yields its connection string. On a
        /// missing entry the indexer returns null, which becomes an empty string, and that is what
        /// makes GetConfiguration skip the remaining steps.
        /// </summary>
        internal static ClE_Config GetConnectionString(ClE_Config vrpConfig)
        {
            try
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                // The path is built from the application's base directory, so the file is looked
                // up beside the running executable and not in the current working directory.
                configFile.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
                Configuration vrlConfig = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                ConnectionStringsSection connectionStrings = (ConnectionStringsSection)vrlConfig.GetSection("connectionStrings");
                // An encrypted section is decrypted only in memory and the file is not saved, so
                // it stays encrypted. A plain section is read first and then, on Windows,
                // encrypted and saved, so the first read there rewrites the file. Under Mono it is
                // left as it is.
                if (connectionStrings.SectionInformation.IsProtected)
                {
                    connectionStrings.SectionInformation.UnprotectSection();
                    vrpConfig.ConnectionString = Convert.ToString(connectionStrings.ConnectionStrings["inMobilus.ConnectionString"]);
                }
                else
                {
                    vrpConfig.ConnectionString = Convert.ToString(connectionStrings.ConnectionStrings["inMobilus.ConnectionString"]);
                    if (vrcCanProtect)
                    {
                        connectionStrings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                        vrlConfig.Save();
                    }
                }

                return vrpConfig;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one ClE_DictionaryObject per row that sp_mob_DictionariesList gives for
        /// dictionary type 13. ObjectId comes from Id, and the trimmed names come from Name and
        /// Name2. A NULL column leaves that property at its default, and no rows give an empty
        /// list. Any SQL or conversion error propagates after the finally block closes the
        /// connection.
        /// </summary>
        internal static List<ClE_DictionaryObject> GetSubiektUsers(string vrpConnectionString)
        {
            List<ClE_DictionaryObject> vrlDicItems = new List<ClE_DictionaryObject>();

            using (SqlConnection vrlConnection = new SqlConnection(vrpConnectionString))
            {
                using (SqlCommand vrlCommand = new SqlCommand("sp_mob_DictionariesList"))
                {
                    vrlCommand.Connection = vrlConnection;
                    vrlCommand.CommandType = CommandType.StoredProcedure;

                    SqlParameter vrDictype = new SqlParameter("@dictype", SqlDbType.SmallInt);
                    // The @dictype value selects which list the procedure returns. GetPriceLevels
                    // and GetPriceLevelsNexo call the same procedure with 06.
                    vrDictype.Value = 13;
                    vrlCommand.Parameters.Add(vrDictype);

                    try
                    {
                        vrlConnection.Open();

                        using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                        {
                            while (vrlReader.Read())
                            {
                                ClE_DictionaryObject vrlDicItem = new ClE_DictionaryObject();
                                if (vrlReader["Id"] != DBNull.Value)
                                {
                                    vrlDicItem.ObjectId = Convert.ToInt32(vrlReader["Id"]);
                                }
                                if (vrlReader["Name"] != DBNull.Value)
                                {
                                    vrlDicItem.PrimaryName = Convert.ToString(vrlReader["Name"]).Trim();
                                }
                                if (vrlReader["Name2"] != DBNull.Value)
                                {
                                    vrlDicItem.SecondaryName = Convert.ToString(vrlReader["Name2"]).Trim();
                                }
                                vrlDicItems.Add(vrlDicItem);
                            }
                        }
                        return vrlDicItems;
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        // Close runs in finally, so the connection is released even when the
                        // reader or a conversion throws.
                        vrlConnection.Close();
                        vrlConnection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Fills vrpConfig from appSettings, but only the fields that are still null or empty, so
        /// values already set by the caller survive. LicenseKey, SferaUser, SferaPass, PhotoSize
        /// and System are read through .Value without a null check, so each of those keys must
        /// exist or a NullReferenceException propagates. Accuracy is the only optional key.
        /// </summary>
        internal static ClE_Config GetApplicationConfig(ClE_Config vrpConfig)
        {
            try
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
                Configuration vrlConfig = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                AppSettingsSection appSettings = (AppSettingsSection)vrlConfig.GetSection("appSettings");
                if (appSettings.SectionInformation.IsProtected)
                {
                    appSettings.SectionInformation.UnprotectSection();
                    if (string.IsNullOrEmpty(vrpConfig.LicenseKey))
                    {
                        vrpConfig.LicenseKey = Convert.ToString(appSettings.Settings["LicenseKey"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.SferaUser))
                    {
                        vrpConfig.SferaUser = Convert.ToString(appSettings.Settings["SferaUser"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.SferaPassword))
                    {
                        vrpConfig.SferaPassword = Convert.ToString(appSettings.Settings["SferaPass"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.PhotoSize))
                    {
                        vrpConfig.PhotoSize = Convert.ToString(appSettings.Settings["PhotoSize"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.System))
                    {
                        vrpConfig.System = Convert.ToString(appSettings.Settings["System"].Value);
                    }
                    // Accuracy is the one key that may be absent, and the null check avoids
                    // dereferencing a missing element.
                    if (string.IsNullOrEmpty(vrpConfig.Accuracy) && appSettings.Settings["Accuracy"] != null)
                    {
                        vrpConfig.Accuracy =  Convert.ToString(appSettings.Settings["Accuracy"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.Accuracy))
                    {
                        // This fallback covers both a missing key and an empty stored value: with
                        // no Accuracy entry and an empty field, Accuracy becomes the string 3.
                        vrpConfig.Accuracy = "3";
                    }
                    vrlConfig.Save();
                }
                else
                {
                    // Same field-by-field fill as the encrypted branch above; only the protection
                    // handling after it differs.
                    if (string.IsNullOrEmpty(vrpConfig.LicenseKey))
                    {
                        vrpConfig.LicenseKey = Convert.ToString(appSettings.Settings["LicenseKey"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.SferaUser))
                    {
                        vrpConfig.SferaUser = Convert.ToString(appSettings.Settings["SferaUser"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.SferaPassword))
                    {
                        vrpConfig.SferaPassword = Convert.ToString(appSettings.Settings["SferaPass"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.PhotoSize))
                    {
                        vrpConfig.PhotoSize = Convert.ToString(appSettings.Settings["PhotoSize"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.System))
                    {
                        vrpConfig.System = Convert.ToString(appSettings.Settings["System"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.Accuracy) && appSettings.Settings["Accuracy"] != null)
                    {
                        vrpConfig.Accuracy = Convert.ToString(appSettings.Settings["Accuracy"].Value);
                    }
                    if (string.IsNullOrEmpty(vrpConfig.Accuracy))
                    {
                        vrpConfig.Accuracy = "3";
                    }
                    // A plain section is encrypted and written back on Windows, so after this read
                    // the appSettings section in the file is protected. Under Mono nothing is
                    // saved.
                    if (vrcCanProtect)
                    {
                        appSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                        vrlConfig.Save();
                    }
                }

                return vrpConfig;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Splits the service's base address into Address and Port using two regular expressions. A
        /// field for which no match is found keeps its previous value, and the section is only
        /// read, never saved.
        /// </summary>
        internal static ClE_Config GetServiceConfig(ClE_Config vrpConfig)
        {
            try
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
                Configuration vrlConfig = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                ServicesSection sectionGroup = (ServicesSection)vrlConfig.GetSection(@"system.serviceModel/services");
                // Index 0 is taken for both the service and its base address, so the file must
                // define at least one of each, and any further services or addresses are ignored.
                string baseUri = sectionGroup.Services[0].Host.BaseAddresses[0].BaseAddress;

                if (!string.IsNullOrEmpty(baseUri))
                {
                    Regex rgxAddress  = new Regex(@"//([\S]*?):");
                    Regex rgxPort     = new Regex(@":(\d{1,5})/");
                    Match vrlMatch      = rgxAddress.Match(baseUri);
                    if (vrlMatch.Success)
                    {
                        vrpConfig.Address = vrlMatch.Groups[1].ToString();
                    }
                    vrlMatch = rgxPort.Match(baseUri);
                    if (vrlMatch.Success)
                    {
                        vrpConfig.Port = vrlMatch.Groups[1].ToString();
                    }
                }

                return vrpConfig;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the profiling options from the parameter table. Each row is a name/value pair, and
        /// the switch copies the value into the matching ClE_Config field, converting it to that
        /// field's type. Unknown names and NULL values are skipped, leaving the field unchanged. An
        /// empty ConnectionString skips the query and returns vrpConfig untouched. Conversion
        /// failures propagate.
        /// </summary>
        internal static ClE_Config GetProfiling(ClE_Config vrpConfig)
        {
            if (!string.IsNullOrEmpty(vrpConfig.ConnectionString))
            {
                using (SqlConnection vrlConnection = new SqlConnection(vrpConfig.ConnectionString))
                {
                    // Only rows with pa_prid 28 are read. The value column is converted separately
                    // in each case below.
                    SqlCommand vrlCommand = new SqlCommand("select pa_nazwa, pa_wartosc from tb_prm_parametr where pa_prid = 28");
                    vrlCommand.CommandType = CommandType.Text;
                    vrlCommand.Connection = vrlConnection;
                    try
                    {
                        vrlConnection.Open();
                        using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                        {
                            while (vrlReader.Read())
                            {
                                if (vrlReader["pa_nazwa"]!=DBNull.Value)
                                {
                                    switch (Convert.ToString(vrlReader["pa_nazwa"]))
                                    {
                                        case "pa_CustomerProfiler":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.CustomerProfiler = Convert.ToString(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_ProductProfiler":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.ProductProfiler = Convert.ToString(vrlReader["pa_wartosc"]);
                                            }
                                           break;
                                        case "pa_Cubby":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                // For a string value, Convert.ToBoolean accepts True
                                                // or False in any letter case and throws
                                                // FormatException on anything else, such as 1.
                                                // SaveProfiling sends these flags as
                                                // Convert.ToString(bool), which produces True or
                                                // False.
                                                vrpConfig.Cubby = Convert.ToBoolean(vrlReader["pa_wartosc"]);
                                            }
                                           break;
                                        case "pa_Buffer":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.Buffer = Convert.ToBoolean(vrlReader["pa_wartosc"]);
                                            }
                                           break;
                                        case "pa_PriceLevels":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.PriceLevels = Convert.ToBoolean(vrlReader["pa_wartosc"]);
                                            }
                                           break;
                                        case "pa_MinPriceLvl":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.MinPriceLevel = Convert.ToInt32(vrlReader["pa_wartosc"]);
                                            }
                                           break;
                                        case "pa_IndividualPriceLock":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.IndividualPriceLock = Convert.ToBoolean(vrlReader["pa_wartosc"]);
                                            }
                                           break;
                                        case "pa_LockSaleBeyoundInv":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.LockSaleBeyoundInv = Convert.ToBoolean(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_AutoSettlements":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.AutoSettlements = Convert.ToBoolean(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_RecieversPayerSQL":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.RecieverPayerSQL = Convert.ToString(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_InBufferInventory":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                // InBufferInventory, Margin and OrderReservation are
                                                // converted with ToInt16, so a stored value outside
                                                // -32768 to 32767, such as 40000, throws
                                                // OverflowException.
                                                vrpConfig.InBufferInventory = Convert.ToInt16(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_OneBufferDocument":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                // The row name pa_OneBufferDocument fills
                                                // MoreThanOneDocInBuffer, and SaveProfiling sends
                                                // that same field as @buffDocNum.
                                                vrpConfig.MoreThanOneDocInBuffer = Convert.ToBoolean(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_ProductTypes":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.ProductTypes = Convert.ToString(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_Margin":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.Margin = Convert.ToInt16(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_OrderReservation":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.OrderReservation = Convert.ToInt16(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_AutoCustomerSymbol":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.AutoCustomerSymbol = Convert.ToBoolean(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        case "pa_DefaultSellPrice":
                                            if (vrlReader["pa_wartosc"] != DBNull.Value)
                                            {
                                                vrpConfig.DefaultSellPrice = Convert.ToInt32(vrlReader["pa_wartosc"]);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        vrlConnection.Close();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        vrlConnection.Dispose();
                    }
                }

            }

            return vrpConfig;
        }

        /// <summary>
        /// Writes vrpConfig out in the order file, database, live connection. The connection
        /// string, appSettings and base address are each saved to the config file at once; then the
        /// profiling options go to the database and Cl_Connection is reopened. A failure at any
        /// step propagates and leaves the earlier steps already saved.
        /// </summary>
        internal static void SetConfiguration(ClE_Config vrpConfig)
        {
            try
            {
                //tutaj zapisanie konfiguracji w plików konfiguracyjnym
                SaveConnectionString(vrpConfig);
                SaveApplicationConfig(vrpConfig);
                SaveServiceConfig(vrpConfig);
                // SaveProfiling does nothing when vrpConfig.ConnectionString is empty.
                SaveProfiling(vrpConfig);
                // The parameterless overload takes its connection string from
                // Cl_Common.GetConnectionString rather than from vrpConfig, and it runs after all
                // the saves.
                InitializeConnection();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Points the shared Cl_Connection at vrpConnectionString and opens a new SqlConnection,
        /// which is left open for other code to use. An empty or null string still sets
        /// ConnectionType and ConnectionString but leaves Cl_Connection.Connection as it was. An
        /// unreachable server makes Open throw after ConnectionString has already been replaced.
        /// </summary>
        internal static void InitializeConnection(string vrpConnectionString)
        {
            Cl_Connection.ConnectionType = E_ConnectionType.ConnectionString;
            Cl_Connection.ConnectionString = vrpConnectionString;
            if (!string.IsNullOrEmpty(Cl_Connection.ConnectionString))
            {
                Cl_Connection.Connection = new SqlConnection(Cl_Connection.ConnectionString);
                Cl_Connection.Connection.Open();
            }
        }

        /// <summary>
        /// Follows the same steps as the public overload, but gets the string from
        /// Cl_Common.GetConnectionString; SetConfiguration is its caller.
        /// </summary>
        private static void InitializeConnection()
        {
            Cl_Connection.ConnectionType = E_ConnectionType.ConnectionString;
            Cl_Connection.ConnectionString = Cl_Common.GetConnectionString();
            if (!string.IsNullOrEmpty(Cl_Connection.ConnectionString))
            {
                Cl_Connection.Connection = new SqlConnection(Cl_Connection.ConnectionString);
                Cl_Connection.Connection.Open();
            }
        }

        /// <summary>
        /// Replaces the inMobilus.ConnectionString entry with vrpConfig.ConnectionString and the
        /// System.Data.SqlClient provider name. Removing before adding leaves a single entry under
        /// that name. An encrypted section is decrypted, edited and encrypted again before saving.
        /// A plain one is encrypted on Windows and saved plain under Mono.
        /// </summary>
        internal static void SaveConnectionString(ClE_Config vrpConfig)
        {
            try
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
                Configuration vrlConfig = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                ConnectionStringsSection connectionStrings = (ConnectionStringsSection)vrlConfig.GetSection("connectionStrings");
                if (connectionStrings.SectionInformation.IsProtected)
                {
                    connectionStrings.SectionInformation.UnprotectSection();
                    connectionStrings.ConnectionStrings.Remove("inMobilus.ConnectionString");
                    ConnectionStringSettings cnString = new ConnectionStringSettings("inMobilus.ConnectionString", vrpConfig.ConnectionString);
                    cnString.ProviderName = "System.Data.SqlClient";
                    connectionStrings.ConnectionStrings.Add(cnString);
                    connectionStrings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    vrlConfig.Save();
                }
                else
                {
                    connectionStrings.ConnectionStrings.Remove("inMobilus.ConnectionString");
                    ConnectionStringSettings cnString = new ConnectionStringSettings("inMobilus.ConnectionString", vrpConfig.ConnectionString);
                    cnString.ProviderName = "System.Data.SqlClient";
                    connectionStrings.ConnectionStrings.Add(cnString);
                    if (vrcCanProtect)
                        connectionStrings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    vrlConfig.Save();
                }
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Reads price level names from the first row that sp_mob_DictionariesList returns for type
        /// 06, which holds the columns twp_NazwaCeny1 to twp_NazwaCeny10. Each column that is
        /// neither NULL nor empty becomes an entry whose ObjectId is the column's number, so a row
        /// with only columns 1 and 3 filled yields ObjectIds 1 and 3. Rows after the first are
        /// ignored.
        /// </summary>
        internal static List<ClE_DictionaryObject> GetPriceLevels(string vrpConnectionString)
        {
            try
            {
                using (SqlConnection vrlConnection = new SqlConnection(vrpConnectionString))
                {
                    vrlConnection.Open();

                    List<ClE_DictionaryObject> vrlLevels = new List<ClE_DictionaryObject>();

                    using (SqlCommand vrlCommand = new SqlCommand("sp_mob_DictionariesList"))
                    {
                        vrlCommand.Connection = vrlConnection;
                        vrlCommand.CommandType = CommandType.StoredProcedure;

                        SqlParameter param = new SqlParameter("@dictype", SqlDbType.SmallInt);
                        param.Value = 06;
                        vrlCommand.Parameters.Add(param);

                        using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                        {
                            vrlReader.Read();
                            // Read is called once. On an empty result it returns false and HasRows
                            // is false, so the list stays empty and no column is accessed.
                            if (vrlReader.HasRows)
                            {
                                // The loop always runs to ten, so all ten twp_NazwaCeny columns
                                // must exist in the result or the reader's indexer throws
                                // IndexOutOfRangeException.
                                for (int i = 1; i <= 10; i++)
                                {
                                    if (vrlReader["twp_NazwaCeny" + Convert.ToString(i)] != DBNull.Value && !string.IsNullOrEmpty(Convert.ToString(vrlReader["twp_NazwaCeny" + Convert.ToString(i)])))
                                    {
                                        ClE_DictionaryObject vrlLevel = new ClE_DictionaryObject();
                                        vrlLevel.ObjectId = i;
                                        vrlLevel.PrimaryName = Convert.ToString(vrlReader["twp_NazwaCeny" + Convert.ToString(i)]);
                                        vrlLevels.Add(vrlLevel);
                                    }
                                }
                            }
                        }
                    }

                    vrlConnection.Close();
                    vrlConnection.Dispose();

                    return vrlLevels;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Variant of GetPriceLevels for a result set with one row per level and Id and Name
        /// columns; every row becomes an entry. A NULL Id makes Convert.ToInt32 throw, while a NULL
        /// Name becomes an empty string.
        /// </summary>
        internal static List<ClE_DictionaryObject> GetPriceLevelsNexo(string vrpConnectionString)
        {
            try
            {
                using (SqlConnection vrlConnection = new SqlConnection(vrpConnectionString))
                {
                    vrlConnection.Open();

                    List<ClE_DictionaryObject> vrlLevels = new List<ClE_DictionaryObject>();

                    using (SqlCommand vrlCommand = new SqlCommand("sp_mob_DictionariesList"))
                    {
                        vrlCommand.Connection = vrlConnection;
                        vrlCommand.CommandType = CommandType.StoredProcedure;

                        SqlParameter param = new SqlParameter("@dictype", SqlDbType.SmallInt);
                        param.Value = 06;
                        vrlCommand.Parameters.Add(param);

                        using (SqlDataReader vrlReader = vrlCommand.ExecuteReader())
                        {
                            while (vrlReader.Read())
                            {
                                ClE_DictionaryObject vrlLevel = new ClE_DictionaryObject();
                                vrlLevel.ObjectId = Convert.ToInt32(vrlReader["Id"]);
                                vrlLevel.PrimaryName = Convert.ToString(vrlReader["Name"]);
                                vrlLevels.Add(vrlLevel);
                            }
                        }
                    }

                    vrlConnection.Close();
                    vrlConnection.Dispose();

                    return vrlLevels;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the seven keys in vrcAppSettingsKeys from vrpConfig, removing each key and adding
        /// it again so it holds exactly one value. PacketSize is always written as 250, whatever
        /// was stored before. The section is encrypted again if it was encrypted; otherwise it is
        /// encrypted on Windows.
        /// </summary>
        internal static void SaveApplicationConfig(ClE_Config vrpConfig)
        {
            try
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
                Configuration vrlConfig = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                AppSettingsSection appSettings = (AppSettingsSection)vrlConfig.GetSection("appSettings");
                if (appSettings.SectionInformation.IsProtected)
                {
                    appSettings.SectionInformation.UnprotectSection();
                    // The keys written here are replaced; other keys the service reads (RC4Key,
                    // LicenceServerUrl) stay in the file.
                    foreach (string vrlKey in vrcAppSettingsKeys)
                        appSettings.Settings.Remove(vrlKey);
                    appSettings.Settings.Add("PacketSize", "250");
                    appSettings.Settings.Add("LicenseKey", vrpConfig.LicenseKey);
                    // Null or empty values are written as empty strings, so the key still exists
                    // for GetApplicationConfig, which reads these keys without a null check.
                    // LicenseKey, System and Accuracy are passed as they are.
                    appSettings.Settings.Add("PhotoSize", String.IsNullOrEmpty(vrpConfig.PhotoSize) ? "" : vrpConfig.PhotoSize);
                    appSettings.Settings.Add("SferaUser", String.IsNullOrEmpty(vrpConfig.SferaUser) ? "" : vrpConfig.SferaUser);
                    appSettings.Settings.Add("SferaPass", String.IsNullOrEmpty(vrpConfig.SferaPassword) ? "" : vrpConfig.SferaPassword);
                    appSettings.Settings.Add("System", vrpConfig.System.ToString());
                    appSettings.Settings.Add("Accuracy", vrpConfig.Accuracy);
                    appSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    vrlConfig.Save();
                }
                else
                {
                    foreach (string vrlKey in vrcAppSettingsKeys)
                        appSettings.Settings.Remove(vrlKey);
                    appSettings.Settings.Add("PacketSize", "250");
                    appSettings.Settings.Add("LicenseKey", vrpConfig.LicenseKey);
                    appSettings.Settings.Add("PhotoSize", String.IsNullOrEmpty(vrpConfig.PhotoSize) ? "" : vrpConfig.PhotoSize);
                    appSettings.Settings.Add("SferaUser", String.IsNullOrEmpty(vrpConfig.SferaUser) ? "" : vrpConfig.SferaUser);
                    appSettings.Settings.Add("SferaPass", String.IsNullOrEmpty(vrpConfig.SferaPassword) ? "" : vrpConfig.SferaPassword);
                    appSettings.Settings.Add("System", vrpConfig.System.ToString());
                    appSettings.Settings.Add("Accuracy", vrpConfig.Accuracy);
                    if (vrcCanProtect)
                        appSettings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                    vrlConfig.Save();
                }
            }
            catch
            {
                throw;
            }
        }

        internal static void SaveServiceConfig(ClE_Config vrpConfig)
        {
            try
            {
                ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
                configFile.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
                Configuration vrlConfig = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
                ServicesSection sectionGroup = (ServicesSection)vrlConfig.GetSection(@"system.serviceModel/services");
                HostElement vrHost = sectionGroup.Services[0].Host;
                // Clearing first drops every other base address of that service, so only the
                // rebuilt one remains.
                vrHost.BaseAddresses.Clear();
                vrHost.BaseAddresses.Add(new BaseAddressElement { BaseAddress = string.Format("http://{0}:{1}/", vrpConfig.Address, vrpConfig.Port) });
                vrlConfig.Save();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends all profiling options to sp_mob_ConfSaveProfiling as VarChar strings. Booleans
        /// become True or False and numbers become their decimal text, which is the form
        /// GetProfiling converts back. Nothing happens when ConnectionString is empty, and SQL
        /// errors propagate after the connection is closed.
        /// </summary>
        internal static void SaveProfiling(ClE_Config vrpConfig)
        {
            if (!string.IsNullOrEmpty(vrpConfig.ConnectionString))
            {
                using (SqlConnection vrlConnection = new SqlConnection(vrpConfig.ConnectionString))
                {
                    SqlCommand vrlCommand = new SqlCommand("sp_mob_ConfSaveProfiling");
                    vrlCommand.CommandType = CommandType.StoredProcedure;
                    vrlCommand.Connection = vrlConnection;

                    SqlParameter vrprofiler = new SqlParameter("@pr_profiler", SqlDbType.VarChar);
                    vrprofiler.Direction = ParameterDirection.Input;
                    SqlParameter vrcuprofiler = new SqlParameter("@cu_profiler", SqlDbType.VarChar);
                    vrcuprofiler.Direction = ParameterDirection.Input;
                    SqlParameter vrcubby = new SqlParameter("@cubby", SqlDbType.VarChar);
                    vrcubby.Value = Convert.ToString(vrpConfig.Cubby);
                    vrcubby.Direction = ParameterDirection.Input;
                    SqlParameter vrbuffer = new SqlParameter("@buffer", SqlDbType.VarChar);
                    vrbuffer.Value = Convert.ToString(vrpConfig.Buffer);
                    vrbuffer.Direction = ParameterDirection.Input;
                    SqlParameter vrlevels = new SqlParameter("@pricelevels", SqlDbType.VarChar);
                    vrlevels.Value = Convert.ToString(vrpConfig.PriceLevels);
                    vrlevels.Direction = ParameterDirection.Input;
                    SqlParameter vrlockSale = new SqlParameter("@lockSale", SqlDbType.VarChar);
                    vrlockSale.Value = Convert.ToString(vrpConfig.LockSaleBeyoundInv);
                    SqlParameter vrminLvl = new SqlParameter("@minPrice", SqlDbType.VarChar);
                    vrminLvl.Value = Convert.ToString(vrpConfig.MinPriceLevel);
                    SqlParameter vrlockInd = new SqlParameter("@lockIndividual", SqlDbType.VarChar);
                    vrlockInd.Value = Convert.ToString(vrpConfig.IndividualPriceLock);
                    SqlParameter vrsettlem = new SqlParameter("@autoSettlements", SqlDbType.VarChar);
                    vrsettlem.Value = Convert.ToString(vrpConfig.AutoSettlements);
                    SqlParameter vrrecpaySQL = new SqlParameter("@recPaySQL", SqlDbType.VarChar);
                    // RecieverPayerSQL and ProductTypes are passed without conversion and without
                    // the NULL mapping used for the two profilers below.
                    vrrecpaySQL.Value = vrpConfig.RecieverPayerSQL;
                    SqlParameter vrInBuffInv = new SqlParameter("@inBuffInv", SqlDbType.VarChar);
                    vrInBuffInv.Value = Convert.ToString(vrpConfig.InBufferInventory);
                    SqlParameter vrBuffDocNum = new SqlParameter("@buffDocNum", SqlDbType.VarChar);
                    vrBuffDocNum.Value = Convert.ToString(vrpConfig.MoreThanOneDocInBuffer);
                    SqlParameter vrProdTypes = new SqlParameter("@prodTypes", SqlDbType.VarChar);
                    vrProdTypes.Value = vrpConfig.ProductTypes;
                    SqlParameter vrMargin = new SqlParameter("@margin", SqlDbType.VarChar);
                    vrMargin.Value = Convert.ToString(vrpConfig.Margin);
                    SqlParameter vrOrderReservation = new SqlParameter("@orderReservation", SqlDbType.VarChar);
                    vrOrderReservation.Value = Convert.ToString(vrpConfig.OrderReservation);
                    SqlParameter vrAutoCustomerSymbol = new SqlParameter("@autoCuSymbol", SqlDbType.VarChar);
                    vrAutoCustomerSymbol.Value = Convert.ToString(vrpConfig.AutoCustomerSymbol);
                    SqlParameter vrDefaultSellPrice = new SqlParameter("@defaultSellPrice", SqlDbType.VarChar);
                    vrDefaultSellPrice.Value = Convert.ToString(vrpConfig.DefaultSellPrice);

                    vrlCommand.Parameters.Add(vrprofiler);
                    vrlCommand.Parameters.Add(vrcuprofiler);
                    vrlCommand.Parameters.Add(vrcubby);
                    vrlCommand.Parameters.Add(vrbuffer);
                    vrlCommand.Parameters.Add(vrlevels);
                    vrlCommand.Parameters.Add(vrlockSale);
                    vrlCommand.Parameters.Add(vrminLvl);
                    vrlCommand.Parameters.Add(vrlockInd);
                    vrlCommand.Parameters.Add(vrsettlem);
                    vrlCommand.Parameters.Add(vrrecpaySQL);
                    vrlCommand.Parameters.Add(vrInBuffInv);
                    vrlCommand.Parameters.Add(vrBuffDocNum);
                    vrlCommand.Parameters.Add(vrProdTypes);
                    vrlCommand.Parameters.Add(vrMargin);
                    vrlCommand.Parameters.Add(vrOrderReservation);
                    vrlCommand.Parameters.Add(vrAutoCustomerSymbol);
                    vrlCommand.Parameters.Add(vrDefaultSellPrice);

                    // The values are assigned after the parameters are added, which works because
                    // they are read only when the command executes. An empty profiler is sent as
                    // NULL rather than as an empty string.
                    if (string.IsNullOrEmpty(vrpConfig.ProductProfiler))
                    {
                        vrprofiler.Value = DBNull.Value;
                    }
                    else
                    {
                        vrprofiler.Value = vrpConfig.ProductProfiler;
                    }
                    if (string.IsNullOrEmpty(vrpConfig.CustomerProfiler))
                    {
                        vrcuprofiler.Value = DBNull.Value;
                    }
                    else
                    {
                        vrcuprofiler.Value = vrpConfig.CustomerProfiler;
                    }

                    try
                    {
                        vrlConnection.Open();
                        vrlCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        vrlConnection.Close();
                        vrlConnection.Dispose();
                    }
                }
            }


        }

        /// <summary>
        /// Runs every script in the Scripts folder beside the executable whose name matches the
        /// pattern for vrpSystem. The Nexo pattern is used when vrpSystem is exactly Nexo
        /// (case-sensitive); any other value, including null, selects the other pattern. Each file
        /// is decrypted, decoded as Windows code page 1250 and executed as one command on a single
        /// open connection. The first failing file stops the run and the exception propagates.
        /// Scripts that already ran stay applied, because nothing is wrapped in a transaction.
        /// </summary>
        internal static void ExecuteScripts(string vrpConnectionString, string vrpSystem)
        {
            using (SqlConnection vrlConnection = new SqlConnection(vrpConnectionString))
            {
                try
                {
                    vrlConnection.Open();

                    string[] vrlFilesNames;
                    if (vrpSystem == "Nexo")
                    {
                        // Only the top level of Scripts is searched. Files in the Custom subfolder
                        // are handled by ExecuteScriptsFromCustomFolder.
                        vrlFilesNames = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "\\Scripts\\", "inMobilusNexoCreate*S.sql", SearchOption.TopDirectoryOnly);
                    }
                    else
                    {
                        vrlFilesNames = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "\\Scripts\\", "inMobilusCreate*S.sql", SearchOption.TopDirectoryOnly);
                    }
                    SqlCommand vrlCommand = new SqlCommand();
                    vrlCommand.CommandType = CommandType.Text;
                    vrlCommand.Connection = vrlConnection;
                    // The same command object is reused for every file, so the 90-second timeout
                    // applies to each script separately.
                    vrlCommand.CommandTimeout = 90;

                    // script encryption key and IV (placeholders)
                    byte[] bytKey = new Byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
                    byte[] bytIV = new Byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                    // Triple DES with a 192-bit key and an 8-byte IV, using the provider's default
                    // CBC mode and PKCS7 padding. Script files must have been encrypted with
                    // exactly these settings, and ExecuteScriptsFromCustomFolder uses the same key
                    // and IV.
                    TripleDESCryptoServiceProvider csp = new TripleDESCryptoServiceProvider();
                    csp.KeySize = 192;
                    csp.Key = bytKey;
                    csp.IV = bytIV;
                    
                    // Files run in the order Directory.GetFiles returns them, which the code does
                    // not sort.
                    foreach (string vrlFileName in vrlFilesNames)
                    {
                        using (FileStream vrlFileStream = new FileStream(vrlFileName, FileMode.Open, FileAccess.Read))
                        {
                            using(CryptoStream vrlCrypto = new CryptoStream(vrlFileStream, csp.CreateDecryptor(csp.Key, csp.IV), CryptoStreamMode.Read))
                            {
                                // Decryption happens while the StreamReader reads through the
                                // CryptoStream, and ReadToEnd holds the whole decrypted script in
                                // memory.
                                using (StreamReader vrlReader = new StreamReader(vrlCrypto,Encoding.GetEncoding(1250)))
                                {
                                    string vrText = vrlReader.ReadToEnd();
                                    // The whole file is one batch, so its text must be valid as a
                                    // single T-SQL batch; GO is a client-side separator and the
                                    // server does not accept it.
                                    vrlCommand.CommandText = vrText;
                                    vrlCommand.ExecuteNonQuery();
                                }
                            }

                           
                        }                        
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    vrlConnection.Close();
                    vrlConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs every .sql file directly inside Scripts\Custom beside the executable. It returns at
        /// once, without opening a connection, when the folder is missing or holds no such file.
        /// Each file is first run as an encrypted script, as in ExecuteScripts. If that throws for
        /// any reason, whether in decryption or in SQL, the same file is read as plain text and run
        /// again. A file that fails both ways only shows an alert naming it, and the loop moves on
        /// to the next file.
        /// </summary>
        internal static void ExecuteScriptsFromCustomFolder(string vrpConnectionString)
        {

            try
            {
                if (Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Scripts\\Custom\\"))
                {
                    string[] vrlFilesNames = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "\\Scripts\\Custom\\", "*.sql", SearchOption.TopDirectoryOnly);
                    if (vrlFilesNames.Length > 0)
                    {
                        using (SqlConnection vrlConnection = new SqlConnection(vrpConnectionString))
                        {
                            try
                            {
                                vrlConnection.Open();
                                SqlCommand vrlCommand = new SqlCommand();
                                vrlCommand.CommandType = CommandType.Text;
                                vrlCommand.Connection = vrlConnection;
                                vrlCommand.CommandTimeout = 90;

                                // script encryption key and IV (placeholders)
                                byte[] bytKey = new Byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
                                byte[] bytIV = new Byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
                                TripleDESCryptoServiceProvider csp = new TripleDESCryptoServiceProvider();
                                csp.KeySize = 192;
                                csp.Key = bytKey;
                                csp.IV = bytIV;

                                foreach (string vrlFileName in vrlFilesNames)
                                {
                                    using (FileStream vrlFileStream = new FileStream(vrlFileName, FileMode.Open, FileAccess.Read))
                                    {
                                        try
                                        {
                                            using (CryptoStream vrlCrypto = new CryptoStream(vrlFileStream, csp.CreateDecryptor(csp.Key, csp.IV), CryptoStreamMode.Read))
                                            {
                                                using (StreamReader vrlReader = new StreamReader(vrlCrypto, Encoding.GetEncoding(1250)))
                                                {
                                                    string vrText = vrlReader.ReadToEnd();
                                                    vrlCommand.CommandText = vrText;
                                                    vrlCommand.ExecuteNonQuery();
                                                }
                                            }

                                        }
                                        catch
                                        {
                                            try
                                            {
                                                // The plain fallback reads with StreamReader's
                                                // default encoding detection, which is UTF-8 unless
                                                // a byte order mark says otherwise, not code page
                                                // 1250 as the encrypted path uses.
                                                using (StreamReader vrlReader = new StreamReader(vrlFileName))
                                                {
                                                    string vrText = vrlReader.ReadToEnd();
                                                    vrlCommand.CommandText = vrText;
                                                    vrlCommand.ExecuteNonQuery();
                                                }
                                            }
                                            catch
                                            {
                                                // Errors in the fallback are swallowed after the
                                                // dialog, so this method throws only for failures
                                                // outside the per-file handling, such as opening the
                                                // connection.
                                                W_Dialog wd = new W_Dialog(E_DialogType.Alert, "Nie można wyklonać skryptów z pliku:" + vrlFileName, "Błąd");
                                                wd.ShowDialog();

                                            }
                                        }
                                    }
                                }

                                
                            }
                            catch
                            {
                                throw;
                            }
                            finally
                            {
                                vrlConnection.Close();
                                vrlConnection.Dispose();
                            }
                        }
                    }
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the property named vrcInstanceContextMode from the first element of the first
        /// service behavior under system.serviceModel/behaviors and returns its value as text. When
        /// the lookup finds no such property, the result is an empty string. Both indexes are 0, so
        /// the file must contain at least one service behavior that has at least one element.
        /// </summary>
        internal static string GetServiceInstanceContextMode()
        {
            string vrlReturn = string.Empty;

            ExeConfigurationFileMap configFile = new ExeConfigurationFileMap();
            configFile.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "inMobilusHostingService.exe.config";
            Configuration vrlConfig = ConfigurationManager.OpenMappedExeConfiguration(configFile, ConfigurationUserLevel.None);
            BehaviorsSection vrlBeh=(BehaviorsSection)vrlConfig.GetSection(@"system.serviceModel/behaviors");
            PropertyInformation vrlProperty = vrlBeh.ServiceBehaviors[0][0].ElementInformation.Properties["vrcInstanceContextMode"];
            if (vrlProperty != null)
            {
                vrlReturn = vrlProperty.Value.ToString();
            }

            return vrlReturn;
        }
    }
}
