/*
 * Runs as a Windows service that hosts a WCF service for the inMobilus server type, keeps a shared
 * SQL connection, and does housekeeping around it. OnStart opens the host, starts the server's
 * communication thread, arms an hourly timer, runs custom SQL scripts from the Scripts\Custom
 * folder, starts a background named-pipe listener, then reloads parameters. On the timer tick that
 * falls in hour 0, licence elements are fetched from a remote server, stored encrypted through a
 * stored procedure and trimmed against user usage, then an update check runs. The pipe thread
 * checks for updates on "update" and ends on "kill", which OnStop sends before closing the host
 * and killing leftover processes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ServiceProcess;
using System.ServiceModel;
using inMobilusServer;
using elmeTia.Utilities;
using elmeTia.Utilities.Parameter;
using System.Configuration;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;
using System.Threading;
using Kjs.AppLife.Update.Controller;
using System.Reflection;
using System.Management;
using System.Diagnostics;
using JSON;
using System.Linq;
using System.Linq.Expressions;
using eltaVio.Utilities;
using eltaVio.Entity;
using dalnoTiaServer.Utilities;
using Utilities = eltaVio.Utilities;
using inMobilus.Common.Common;

namespace inMobilusHostingService
{
    public partial class HostingService : ServiceBase
    {
        public HostingService()
        {
            InitializeComponent();
            // The shared connection is opened in the constructor, so a database that cannot be
            // reached throws here, before OnStart ever runs.
            InitializeConnection();
        }

        /// <summary>
        /// Static, and at most one host is kept: OnStart closes any host left from an earlier start
        /// before creating a new one, and OnStop sets it back to null.
        /// </summary>
        internal static ServiceHost vrcServiceHost = null;

        /// <summary>
        /// Created on the first OnStart and reused if the service is started again in the same
        /// process.
        /// </summary>
        private System.Timers.Timer vrcTimer;
        /// <summary>
        /// Listens on the update pipe; created once and then reused, like the timer.
        /// </summary>
        private Thread vrcUpdateThread;
        

        protected override void OnStart(string[] args)
        {
            if (vrcServiceHost != null)
            {
                vrcServiceHost.Close();
            }

            // Create the ServiceHost.
            vrcServiceHost = new ServiceHost(typeof(inMobilusServer.inMobilus));

            // Open the ServiceHostBase to create listeners and start 
            // listening for messages.
            vrcServiceHost.Open();

            // Errors from starting the server's communication thread are logged and swallowed, so
            // the service still finishes starting.
            StartMaintenanceThread();

            if (vrcTimer == null)
            {
                // The interval is in milliseconds: 3600 * 1000 = 3,600,000 ms, one hour. With
                // AutoReset the timer keeps firing every hour, not just once.
                vrcTimer = new System.Timers.Timer(3600*1000);

                // Hook up the Elapsed event for the timer. 
                vrcTimer.AutoReset = true;
            }
            
            vrcTimer.Elapsed += new System.Timers.ElapsedEventHandler(vrcTimer_Elapsed);
            // The first tick comes one hour after start, not at start.
            vrcTimer.Enabled = true;

            
            //zmiany w sql
            ExecuteCustomScripts();
            
            // Start is only tried when the thread is not alive. A thread that has already run to
            // its end cannot be started again, and the exception this raises is logged below.
            if (vrcUpdateThread == null)
            {
                vrcUpdateThread = new Thread(new ThreadStart(HostingService.UpdateThread));
                // A background thread does not keep the process alive once the service stops.
                vrcUpdateThread.IsBackground = true;
            }
            if (!vrcUpdateThread.IsAlive)
            {
                try
                {
                    vrcUpdateThread.Start();
                }
                catch (Exception ex)
                {
                    Utilities.Cl_ErrorLog.LogError(ex, false, inMobilusServer.inMobilus.LicenseKey);
                }
            }
            // Parameters are reloaded last, after the custom database scripts have run.
            inMobilusCommon.InMobilusParameters.ReloadParameters();
        }

        #region inMobilus

        /// <summary>
        /// With a one-hour interval, normally one tick a day lands in hour 0. If UpdateLicences
        /// throws, CheckForUpdates after it is skipped for that tick.
        /// </summary>
        private void vrcTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //Sprawdzanie licencji raz na dobę
            if (DateTime.Now.Hour == 0)
            {
                UpdateLicences();
                CheckForUpdates(false);
            }
        }

        /// <summary>
        /// Poinformowanie usługi, aby wyłączyła działanie
        /// </summary>
        protected override void OnStop()
        {
            // The key is read first so the process cleanup at the end can still log with it after
            // the host is closed.
            string iStrLicenceKey = inMobilusServer.inMobilus.LicenseKey;
            try
            {
                // Connects to the service's own update pipe as a client and sends "kill" so
                // UpdateThread leaves its loop. Connect waits up to 1000 ms, and any failure, such
                // as no listener, is ignored.
                using (NamedPipeClientStream iCStream = new NamedPipeClientStream(".", "inMobilusUpdatePipe", PipeDirection.Out))
                {
                    try
                    {
                        iCStream.Connect(1000);
                        if (iCStream.IsConnected && iCStream.CanWrite)
                        {
                            StringStreamHelper ssh = new StringStreamHelper(iCStream);
                            ssh.WriteString("kill");
                            iCStream.Close();
                            iCStream.Dispose();
                        }
                    }
                    catch { }
                }

                // Abort then ends the listener thread in any case, for example while it is busy in
                // an update check.
                vrcUpdateThread.Abort();

                if (vrcServiceHost != null)
                {
                    vrcServiceHost.Close();
                    vrcServiceHost = null;
                }

                if (vrcTimer != null)
                {
                    vrcTimer.Dispose();
                }
                // Runs last. The outer empty catch means an exception in any earlier step silently
                // skips the steps after it.
                HostingService.ProcessesCleanup(iStrLicenceKey);
            }
            catch { }
        }

        /// <summary>
        /// Runs every .sql file found under Scripts\Custom, subfolders included, as one command
        /// each on a single connection. Each file is first read as TripleDES-encrypted text decoded
        /// with code page 1250. If decrypting or executing it throws, the file is read again as
        /// plain text and executed. A second failure is ignored and the next file is taken.
        /// Connection errors go to the outer catch and are logged. The method returns quietly when
        /// the folder is missing or empty.
        /// </summary>
        public static void ExecuteCustomScripts()
        {
            try
            {
                if (Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Scripts\\Custom\\"))
                {
                    // Files are taken in the order GetFiles returns them; the code does no
                    // sorting.
                    string[] iLStrFiles = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "\\Scripts\\Custom\\", "*.sql", SearchOption.AllDirectories);
                    if (iLStrFiles.Length > 0)
                    {
                        using (SqlConnection iCConnection = new SqlConnection(GetConnectionString()))
                        {
                            try
                            {
                                iCConnection.Open();
                                using (SqlCommand iCCommand = new SqlCommand())
                                {
                                    iCCommand.CommandType = CommandType.Text;
                                    iCCommand.Connection = iCConnection;
                                    // Each script may run for up to 90 seconds before the command
                                    // times out.
                                    iCCommand.CommandTimeout = 90;

                                    // 24 bytes, which matches the 192-bit KeySize set below.
                                    byte[] iLBKey = new byte[]{1, 2, 3, 4, 5, 6, 7, 
                                        8, 9, 10, 11, 12, 13, 14, 15, 
                                        16, 17, 18, 19, 20, 21, 22, 23, 
                                        24};
                                    // 8 bytes, the TripleDES block size, as the IV must be.
                                    byte[] iLBIV = new byte[]{1, 2, 3, 4, 5, 6, 
                                        7, 8};
                                    using (TripleDESCryptoServiceProvider iCCry = new TripleDESCryptoServiceProvider() { KeySize = 192, Key = iLBKey, IV = iLBIV })
                                    {
                                        foreach (string iStrFile in iLStrFiles)
                                        {
                                            using (FileStream iCFile = new FileStream(iStrFile, FileMode.Open, FileAccess.Read))
                                            {
                                                try
                                                {
                                                    using (CryptoStream iCCSt = new CryptoStream(iCFile, iCCry.CreateDecryptor(iCCry.Key, iCCry.IV), CryptoStreamMode.Read))
                                                    {
                                                        using (StreamReader iCSr = new StreamReader(iCCSt, System.Text.Encoding.GetEncoding(1250)))
                                                        {
                                                            string iStrCommand = iCSr.ReadToEnd();
                                                            iCCommand.CommandText = iStrCommand;
                                                            iCCommand.ExecuteNonQuery();
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                    // Fallback for files that did not decrypt. It also
                                                    // runs when decrypted SQL failed to execute, so such
                                                    // a file is then retried as raw text.
                                                    try
                                                    {
                                                        using (StreamReader iCRsr = new StreamReader(iStrFile))
                                                        {
                                                            string iStrCommand = iCRsr.ReadToEnd();
                                                            iCCommand.CommandText = iStrCommand;
                                                            iCCommand.ExecuteNonQuery();
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                }
                                
                            }
                            catch { throw; }
                            finally
                            {
                                // Close and Dispose here repeat what the enclosing using block
                                // does on exit; calling them twice is harmless.
                                iCConnection.Close();
                                iCConnection.Dispose();
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                Utilities.Cl_ErrorLog.LogError(ex, false, "1111111111");
            }
        }

        /// <summary>
        /// Pipe server with a single instance that only reads, so one client is handled at a time.
        /// Each connection carries one string: "update" runs an update check, "kill" leaves the
        /// loop, and any other text is ignored. After each message the pipe disconnects so the next
        /// client can connect. An exception ends the thread after it is logged, and nothing
        /// restarts the loop.
        /// </summary>
        public static void UpdateThread()
        {
            try
            {
                using (NamedPipeServerStream iSStream = new NamedPipeServerStream("inMobilusUpdatePipe", PipeDirection.In, 1))
                {
                    while (true)
                    {
                        // Blocks here until a client connects.
                        iSStream.WaitForConnection();
                        StringStreamHelper ssh = new StringStreamHelper(iSStream);
                        string iStrData = ssh.ReadString();
                        if (iStrData == "update")
                        {
                            // The check runs on this thread, so no other client is accepted until
                            // it finishes.
                            HostingService.CheckForUpdates(true);
                        }
                        else if (iStrData == "kill")
                        {
                            // Leaves before Disconnect; the using block then disposes the pipe.
                            break;
                        }
                        iSStream.Disconnect();
                    }
                }
                
            }
            catch (Exception ex)
            {
                Utilities.Cl_ErrorLog.LogError(ex, false, "1111111111");
            }
        }

        /// <summary>
        /// Configures the update controller and asks whether updates exist. Update then picks the
        /// one allowed for this licence, or none. The chosen update is downloaded, running
        /// processes with the given name are ended, and the update is applied with system
        /// elevation. Any exception, including one from the licence query in Update, is logged with
        /// the licence key.
        /// </summary>
        internal static void CheckForUpdates(bool vrpShowWindow)
        {
            
            string iStrLicenceKey = inMobilusServer.inMobilus.LicenseKey;

            using (UpdateController update = new UpdateController())
            {
                update.ApplicationId = new Guid("00000000-0000-0000-0000-000000000000");
                update.PublicKeyToken = "<RSAKeyValue><Modulus>xhPRUTwgvTfyZiQFw/PnY/ZrND5jppOvJYpP/W13yDU2Btjj8KqKHHW019oCsTyxx0fOTY7skfpEMhKjJo4WNKlnG9ynhMLOCXEwlOYlxO3Nf1IszCcA2ty7Ow9KpeFqhaoYbXLGqvToSX/UGpXlU36Ac/exEpcRNDHDBO+06gk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                update.UpdateLocation = @"http://updates.example/updates";
                update.UseHostAssemblyVersion = true;
                update.ElevationType = UpdateElevationType.SystemService;
                update.UpdateLocationDomain=string.Empty;
                try
                {
                    if (update.CheckForUpdate())
                    {
                        UpdateInformation vrlInf = Update(iStrLicenceKey, update.AvailableUpdates);
                        if (vrlInf != null)
                        {
                            update.CurrentUpdate = vrlInf;

                            update.DownloadUpdate();

                            // Processes of this name are ended between download and apply.
                            foreach (Process vrlProcess in Process.GetProcessesByName("telsaVan"))
                            {
                                vrlProcess.Kill();
                            }
                            
                            update.ApplyUpdate(ApplyUpdateOptions.SystemElevate);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utilities.Cl_ErrorLog.LogError(ex, false, iStrLicenceKey);
                }
            }
        }

        /// <summary>
        /// Uses a WMI query to find processes with either of two executable names. Only those whose
        /// owner is SYSTEM are killed. The first exception stops the loop and is logged, so later
        /// matches stay running.
        /// </summary>
        internal static void ProcessesCleanup(string vrpLicenceKey)
        {
            try
            {
                using (ManagementObjectSearcher iCSearcher = new ManagementObjectSearcher(new SelectQuery("Win32_Process", "Name = 'Navireo.exe' OR Name = 'Subiekt.exe'")))
                {
                    using (ManagementObjectCollection iLProcesses = iCSearcher.Get())
                    {
                        foreach (ManagementObject vrlPr in iLProcesses)
                        {
                            // GetOwner writes the owning user name into the first slot. A return
                            // value of 0 means the call succeeded and that slot is filled.
                            object[] iLParam = new object[1];
                            if ((UInt32)vrlPr.InvokeMethod("GetOwner", iLParam) == 0 && ((String)iLParam[0]) == "SYSTEM")
                            {
                                using (Process iCPr = Process.GetProcessById(Convert.ToInt32(vrlPr["ProcessId"])))
                                {
                                    iCPr.Kill();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.Cl_ErrorLog.LogError(ex, false, vrpLicenceKey);
            }
        }

        /// <summary>
        /// Sends a company query with a Unix timestamp, device ID and licence key, then reads the
        /// "data" table of the reply. If mc_updates is 1, the first available update is returned
        /// with no version check. Otherwise mc_maxversion is parsed, and the first available update
        /// whose minor number equals its minor is compared with the calling assembly's version. A
        /// missing mc_updates converts to 0 and takes the version path. An empty mc_maxversion
        /// makes the Version constructor throw.
        /// </summary>
        internal static UpdateInformation Update(string vrpLicKey, AvailableUpdateCollection vrpCurrentUpds)
        {
            Hashtable iHLicenceElements = new Hashtable
            {
                {"timestamp", ConvertDateTimeToLong(DateTime.Now)},
                {"method", "serverGetCompany"},
                {"deviceID", "INMOBILUS_SERVICE"},
                {"licenseKey", vrpLicKey}
            };

            iHLicenceElements = (Hashtable)Cl_HttpCommunication.SendMessageToServer(iHLicenceElements)["data"];

            if (Convert.ToInt16(iHLicenceElements["mc_updates"]) == 1)
            {
                return vrpCurrentUpds[0];
            }
            else
            {
                Version vrlMaxVersion = new Version(Convert.ToString(iHLicenceElements["mc_maxversion"]));
                
                // Example: max version 3.4 with updates 3.2 and 3.4 selects 3.4. If no update has
                // minor 4, null is returned.
                UpdateInformation vrlInfo = vrpCurrentUpds.FirstOrDefault(x => x.Version.Minor == vrlMaxVersion.Minor);
                Version vrlCurrentVersion = Assembly.GetCallingAssembly().GetName().Version;
                if (vrlInfo != null)
                {
                    // Example: current version 2.7 and candidate 3.4 gives 3 > 2, so it is
                    // returned. With current 3.6, the majors are equal and 4 < 6, so null is
                    // returned.
                    if (vrlInfo.Version.Major > vrlCurrentVersion.Major)
                    {
                        return vrlInfo;
                    }
                    else if (vrlInfo.Version.Minor >= vrlCurrentVersion.Minor)
                    {
                        return vrlInfo;
                    }
                    else return null;
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Counts seconds from 1970-01-01 using the value as given, which is local time when
        /// DateTime.Now is passed, not UTC. The result is rounded to a whole second. Example:
        /// 1970-01-02 00:00 gives 86400.
        /// </summary>
        public static long ConvertDateTimeToLong(DateTime vrpDateTime)
        {
            DateTime unixStart = new DateTime(1970, 1, 1);
            return Convert.ToInt64((vrpDateTime - unixStart).TotalSeconds);
        }

        /// <summary>
        /// Opens the configuration file of inMobilusHostingService.exe in the base directory and
        /// reads "inMobilus.ConnectionString". If the section is protected, it is unprotected in
        /// memory first. Either branch returns the setting's connection string, or an empty string
        /// when the entry is missing. Any error is logged and also yields an empty string, on which
        /// a later Open fails.
        /// </summary>
        internal static string GetConnectionString()
        {
            try
            {
                ConnectionStringsSection iCSS = (ConnectionStringsSection)ConfigurationManager.OpenExeConfiguration(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe")).GetSection("connectionStrings");
                if (iCSS.SectionInformation.IsProtected)
                {
                    iCSS.SectionInformation.UnprotectSection();
                    return Convert.ToString(iCSS.ConnectionStrings["inMobilus.ConnectionString"]);
                }
                else
                {
                    return Convert.ToString(iCSS.ConnectionStrings["inMobilus.ConnectionString"]);
                }
                

            }
            catch (Exception ex)
            {
                Utilities.Cl_ErrorLog.LogError(ex, false, "1111111111");
                return "";
            }
        }

        /// <summary>
        /// Fetches the company's licence elements and throws when the reply is null or carries the
        /// error flag. Each row is mapped to an element, the raw rows are saved through
        /// SaveLicences, and the users' stored licences are read back. For each element, user
        /// entries with the same Id and a UsedStatus of 1 or -1 are counted. When that count
        /// exceeds a positive Amount, the trim procedure is asked to remove the excess.
        /// </summary>
        internal static void UpdateLicences()
        {
            List<ClE_LicenceElement> vrlElements=new List<ClE_LicenceElement>();

            Hashtable iHLicenceElements = new Hashtable {
                {"deviceID", "SERVICE_APP"},
                {"licenseKey", inMobilusServer.inMobilus.LicenseKey},
                {"method", "serverGetCompanyLicenceElementsNew"},
                {"timestamp", ConvertDateTimeToLong(DateTime.Now)}
            };

            iHLicenceElements = Cl_HttpCommunication.SendMessageToServer(iHLicenceElements);
            if (iHLicenceElements != null)
            {
                if (Convert.ToBoolean(iHLicenceElements["error"]))
                {
                    throw new Exception(Convert.ToString(iHLicenceElements["errorMsg"]));
                }
                else
                {
                    ArrayList vrlarray = (ArrayList)iHLicenceElements["data"];
                    foreach (Hashtable vrlElem in vrlarray)
                    {
                        ClE_LicenceElement vrlElement = new ClE_LicenceElement();
                        vrlElement.Id = Convert.ToInt32(vrlElem["mce_id"]);
                        vrlElement.LicenceType = Convert.ToInt32(vrlElem["mce_me_id"]);
                        vrlElement.ElementStatus = Convert.ToInt32(vrlElem["mce_licencetype"]);
                        vrlElement.Amount = Convert.ToInt32(vrlElem["mce_count"]);
                        // A positive no-term flag means the element never expires, so Due stays
                        // null. Otherwise the term date is parsed.
                        if (Convert.ToInt32(vrlElem["mce_licencenotermin"]) > 0)
                        {
                            vrlElement.Due = null;
                        }
                        else
                        {
                            vrlElement.Due = Convert.ToDateTime(vrlElem["mce_licencetermin"]);
                        }

                        vrlElements.Add(vrlElement);
                    }
                    // Saves the raw server rows, not the mapped list.
                    SaveLicences(vrlarray);

                    List<ClE_LicenceElement> vrlCLientsState = GetUsersLicences();
                    foreach (ClE_LicenceElement vrlElement in vrlElements)
                    {
                        int vrlCount=vrlCLientsState.Count(x=>x.Id==vrlElement.Id && Math.Abs(x.UsedStatus)==1);
                        // Example: Amount 5 with 7 matching users passes 2 as @count. An Amount of
                        // 0 never triggers a trim. Errors in the trim are logged, and the loop
                        // goes on to the next element.
                        if(vrlCount>vrlElement.Amount && vrlElement.Amount>0)
                        {
                            using (SqlConnection iCConn = new SqlConnection(GetConnectionString()))
                            {
                                try
                                {
                                    iCConn.Open();
                                    using (SqlCommand iCCom = new SqlCommand("sp_mob_UserLicencesTrim") { Connection = iCConn, CommandType = System.Data.CommandType.StoredProcedure })
                                    {
                                        SqlParameter iCPar = new SqlParameter("@count", System.Data.SqlDbType.Int) { Value = vrlCount - vrlElement.Amount };
                                        iCCom.Parameters.Add(iCPar);
                                        iCCom.ExecuteNonQuery();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Utilities.Cl_ErrorLog.LogError(ex, false,"1111111111");
                                }
                                finally
                                {
                                    iCConn.Close();
                                    iCConn.Dispose();
                                }
                            }

                        }
                    }
                }
            }
            else
            {
                throw new Exception("Otrzymane dane dotyczące licencji były puste.");
            }
            
        }


        public static void SaveLicences(ArrayList vrpLicences)
        {
            string iStrLicences = string.Empty;


            using (SqlConnection iCConn = new SqlConnection(GetConnectionString()))
            {
                try
                {
                    iCConn.Open();
                    using (SqlCommand iCCom = new SqlCommand("sp_mob_LicenceManipulation") { Connection = iCConn, CommandType = System.Data.CommandType.StoredProcedure })
                    {
                        SqlParameter iCPar = new SqlParameter("@licence", System.Data.SqlDbType.VarChar);
                        iCCom.Parameters.Add(iCPar);

                        //объект вводится здесь
                        
                        iStrLicences = JSON.JSON.JsonEncode(vrpLicences);
                        iStrLicences = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(iStrLicences));
                        iStrLicences = RC4.Encrypt("RC4_KEY_PLACEHOLDER", iStrLicences, false);
                        iStrLicences = RC4.bin2hex(iStrLicences);
                        iCPar.Value = iStrLicences;
                        //выполнить
                        iCCom.ExecuteNonQuery();
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    iCConn.Close();
                    iCConn.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads each user's stored licence from the procedure's result and skips rows where
        /// us_licence is DBNull. It reverses the SaveLicences encoding: hex to binary, RC4 decrypt,
        /// Base64 to UTF-8 text, then JSON to a list of tables. Each table becomes one element in a
        /// single flat list across all users. There is no catch, so a bad row makes the whole call
        /// throw.
        /// </summary>
        public static List<ClE_LicenceElement> GetUsersLicences()
        {
            List<ClE_LicenceElement> vrlElements = new List<ClE_LicenceElement>();
            using (SqlConnection iCConn = new SqlConnection(GetConnectionString()))
            {
                iCConn.Open();
                using (SqlCommand iCCom = new SqlCommand("sp_mob_UsersLicencesGet") { CommandType = CommandType.StoredProcedure, Connection = iCConn })
                {
                    using (SqlDataReader iCReader = iCCom.ExecuteReader())
                    {
                        while (iCReader.Read())
                        {
                            if (iCReader["us_licence"] != DBNull.Value)
                            {
                                string iStrCurrentLicence = Convert.ToString(iCReader["us_licence"]);

                                iStrCurrentLicence = RC4.pack("H*", iStrCurrentLicence);
                                iStrCurrentLicence = RC4.Decrypt("", iStrCurrentLicence, false);
                                iStrCurrentLicence = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(iStrCurrentLicence));

                                ArrayList vrlAr = (ArrayList)JSON.JSON.JsonDecode(iStrCurrentLicence);

                                foreach (Hashtable vrlEl in vrlAr)
                                {
                                    vrlElements.Add(new ClE_LicenceElement(vrlEl));
                                }

                            }
                        }
                    }
                }
            }
            return vrlElements;
        }

        /// <summary>
        /// Errors from starting the server's communication thread are logged with an empty licence
        /// key and do not stop OnStart.
        /// </summary>
        private void StartMaintenanceThread()
        {
            try
            {
                inMobilusServer.inMobilus.StartCommThread();
            }
            catch (Exception ex)
            {
                Utilities.Cl_ErrorLog.LogError(ex, false, String.Empty);
            }

        }

		#endregion

		/// <summary>
		/// Sets the shared static connection from the server's own connection string, not from
		/// GetConnectionString, and opens it immediately.
		/// </summary>
		private void InitializeConnection()
		{
            Cl_Connection.Connection = new SqlConnection(inMobilusServer.inMobilus.ConnectionString);
            
            Cl_Connection.Connection.Open();
		}

    }
}
