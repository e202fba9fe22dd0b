/*
 * Reports an exception in two ways. Its details are gathered into a Hashtable, written to the
 * event log through Cl_Diagnostics, and sent as an "errorReport" request through
 * Cl_HttpCommunication, together with a Unix-seconds timestamp and a licence key. The key comes
 * from the caller or, when null, from the service executable's appSettings; GetLicenceKey also
 * encrypts that section on its first read on Windows. Reporting never throws to the caller: a
 * failure while preparing or sending is written to the event log, and anything beyond that is
 * discarded.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Reflection;

using JSON;
using eltaVio.Entity;
using inMobilus.Common.Parameter.Interface;
using inMobilus.Common.Common;
using System.Data.SqlClient;
using MobileBase.Utilities;

namespace eltaVio.Utilities
{
    public class Cl_ErrorLog
    {
        public static void LogError(Exception vrpEx, bool vrpUnhandled)
        {
            LogError(vrpEx, vrpUnhandled, null);
        }

        /// <summary>
        /// Logs the error and reports it to the vendor server with the given licence key; a null key
        /// is read from the configuration.
        /// </summary>
        public static void LogError(Exception vrpEx, bool vrpUnhandled, string vrpLicenceKey)
        {
            // The outer catch keeps even a failure inside the inner error logging from escaping an
            // error handler.
            try
            {
                #region LogError

                try
                {
                    #region Prepare data to send

                    // prepare data to send
                    Hashtable vrlRequestValue = ErrorToHashtable(vrpEx, vrpUnhandled);

                    // write data to eventlog
                    Cl_Diagnostics.LogEvent(JSON.JSON.JsonEncode(vrlRequestValue), false);

                    // prepare server request
                    Hashtable vrlRequest = new Hashtable();
                    // The error fields go under "value", next to method, device and licence
                    // fields. SendMessageToServer then encodes and encrypts the whole table.
                    vrlRequest.Add("value", vrlRequestValue);
                    vrlRequest.Add("timestamp", ConvertDateTimeToLong(DateTime.Now));
                    vrlRequest.Add("method", "errorReport");
                    vrlRequest.Add("deviceID", "INMOBILUS_SERVICE");
                    // ?? replaces only null, so an empty key passed by the caller is sent
                    // unchanged.
                    vrlRequest.Add("licenseKey", vrpLicenceKey ?? GetLicenceKey());

                    #endregion

                    #region Send to server

                    // start new session
                    using (Cl_HttpCommunication vrlHttpCommunication = new Cl_HttpCommunication())
                    {
                        Hashtable vrlResponse = Cl_HttpCommunication.SendMessageToServer(vrlRequest);

                        // A reply with "error" set to true is only logged. A missing or false
                        // "error" counts as success, and nothing from the reply is returned to the
                        // caller.
                        if (vrlResponse != null && Convert.ToBoolean(vrlResponse["error"]))
                        {
                            // write exception to eventlog
                            Cl_Diagnostics.LogEvent(Convert.ToString(vrlResponse["errorMsg"]), false);
                        }
                    
                    #endregion
                    
                    }
                }
                catch (Exception ex)
                {
                    // Failures while building or sending the report are logged as one entry
                    // holding the exception message after a fixed prefix.
                    Cl_Diagnostics.LogEvent("Błąd podczas logowania: " + ex.Message, false);
                } 

                #endregion

            }
            catch
            { }
        }

        #region Conversions

        /// <summary>
        /// Returns whole seconds since the Unix epoch, rounded to the nearest second; for example,
        /// a time one day after the epoch gives 86400. DateTime.Now is local time and the epoch
        /// value has Kind Unspecified, so the subtraction uses the clock values as they are,
        /// without converting to UTC.
        /// </summary>
        public static long ConvertDateTimeToLong(DateTime vrpDateTime)
        {
            DateTime vrlUnixTime = new DateTime(1970, 1, 1);
            return Convert.ToInt64((vrpDateTime - vrlUnixTime).TotalSeconds);
        }

        /// <summary>
        /// Always sets className, version, when, unhandled and error. It adds innerEx only when an
        /// inner exception exists, and data only when a stack trace exists. The version is read
        /// from the service executable in the application base directory, so a missing file makes
        /// AssemblyName.GetAssemblyName throw.
        /// </summary>
        public static Hashtable ErrorToHashtable(Exception vrpEx, bool vrpUnhandled)
        {
            try
            {
                Hashtable vrlHashtable = new Hashtable();

                // className
                string vrlClassName = vrpEx.GetType().Name;
                if (string.IsNullOrEmpty(vrlClassName))
                {
                    vrlClassName = string.Empty;
                }
                vrlHashtable.Add("className", vrlClassName);

                // version
                vrlHashtable.Add("version", AssemblyName.GetAssemblyName(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe")).Version.ToString());

                // kiedy
                string vrlWhen;
                
                // TargetSite is null for an exception that was never thrown; "when" is then an
                // empty string.
                if (vrpEx.TargetSite != null)
                {
                    vrlWhen = vrpEx.TargetSite.ToString();
                }
                else 
                {
                    vrlWhen = string.Empty;
                }

                vrlHashtable.Add("when", vrlWhen);

                // unhandled
                vrlHashtable.Add("unhandled", Convert.ToString(vrpUnhandled));

                // error
                vrlHashtable.Add("error", vrpEx.Message);

                // Error innerException
                if (vrpEx.InnerException != null)
                {
                    // When an inner exception exists, innerEx is always present, as an empty
                    // string if its message is empty.
                    if (!string.IsNullOrEmpty(vrpEx.InnerException.Message))
                    {
                        vrlHashtable.Add("innerEx", vrpEx.InnerException.Message);
                    }
                    else
                    {
                        vrlHashtable.Add("innerEx", "");
                    }
                }

                // data
                if (!string.IsNullOrEmpty(vrpEx.StackTrace))
                {
                    // StackTrace is null for an exception that was created but never thrown, so
                    // "data" is then left out.
                    vrlHashtable.Add("data", vrpEx.StackTrace);
                }

                return vrlHashtable;
            }
            catch
            {
                throw;
            }
        }


        #endregion

        #region Licences

        /// <summary>
        /// Returns the LicenseKey appSetting from the service executable's config file. A protected
        /// section is decrypted in memory only. An unprotected section is read, then encrypted with
        /// DPAPI and saved, so later reads take the protected branch. A missing LicenseKey entry
        /// makes the .Value access throw NullReferenceException.
        /// </summary>
        internal static string GetLicenceKey()
        {
            try
            {
                Configuration vrlConfig = ConfigurationManager.OpenExeConfiguration(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inMobilusHostingService.exe"));
                AppSettingsSection vrlAppSettingsSection = (AppSettingsSection)vrlConfig.GetSection("appSettings");
                string vrlLicenceKey = string.Empty;

                // is config section protected
                if (vrlAppSettingsSection.SectionInformation.IsProtected)
                {
                    vrlAppSettingsSection.SectionInformation.UnprotectSection();
                    vrlLicenceKey = Convert.ToString(vrlAppSettingsSection.Settings["LicenseKey"].Value);

                }
                else // if not protected, make protection
                {
                    vrlLicenceKey = Convert.ToString(vrlAppSettingsSection.Settings["LicenseKey"].Value);
                    // DPAPI exists only on Windows: under Mono, ProtectSection and Save empty the file.
                    if (Type.GetType("Mono.Runtime") == null)
                    {
                        vrlAppSettingsSection.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                        vrlConfig.Save();
                    }

                }

                return vrlLicenceKey;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion


    }
}
