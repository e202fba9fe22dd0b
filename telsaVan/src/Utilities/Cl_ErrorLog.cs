/*
 * Reports an exception in two ways. The JSON of its details goes to the Windows Event Log, and
 * then the same details go to the server in an errorReport request through Cl_HttpCommunication.
 * ErrorToHashtable builds the details, WriteToEventLog writes entries and creates the event source
 * when it is missing, and LogError ties the steps together without throwing to its caller.
 */
using System.Collections;
using System;
using System.Diagnostics;
using eltaVio.Utilities;
using System.Reflection;
using JSON;

namespace telsaVan.Utilities
{
    public class Cl_ErrorLog
    {
        public static long ConvertDateTimeToLong(DateTime vrpDateTime)
        {
            DateTime vrlDateTime = new DateTime(1970, 1, 1);
            return Convert.ToInt64((vrpDateTime - vrlDateTime).TotalSeconds);
        }
        public static DateTime ConvertLongToDateTime(long vrpLongDate)
        {
            System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(Convert.ToDouble(vrpLongDate));

            return dateTime.ToLocalTime();
        }

        public static void LogError(Exception vrpEx, bool vrpUnhandled, string vrpLicenceKey)
        {
            try
            {
                // The inner catch records a failure of any step in the Event Log. The outer empty
                // catch swallows a failure of that write itself.
                try
                {

                    // The table is written to the Event Log before the server call, so the details
                    // are kept locally even when sending fails.
                    Hashtable vrlLogTable = ErrorToHashtable(vrpEx, vrpUnhandled);

                    //Zapisuje tabelę błędu w pliku Event Log
                    WriteToEventLog(JSON.JSON.JsonEncode(vrlLogTable));

                    Hashtable vrlRequest = new Hashtable();

                    vrlRequest.Add("value", vrlLogTable);
                    // Seconds since 1970 taken from the local clock through ConvertDateTimeToLong.
                    vrlRequest.Add("timestamp", Cl_ErrorLog.ConvertDateTimeToLong(DateTime.Now));
                    vrlRequest.Add("method", "errorReport");
                    vrlRequest.Add("deviceID", "SERVICE_APP");
                    vrlRequest.Add("licenseKey", vrpLicenceKey);

                    using (Cl_HttpCommunication vrlCon = new Cl_HttpCommunication())
                    {
                        Hashtable vrlTable = Cl_HttpCommunication.SendMessageToServer(vrlRequest);

                        if (vrlTable != null)
                        {
                            // Convert.ToBoolean turns the null of a missing key into false, so a
                            // reply without "error" counts as success.
                            if (Convert.ToBoolean(vrlTable["error"]))
                            {
                                WriteToEventLog(Convert.ToString(vrlTable["errorMsg"]));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteToEventLog("Błąd podczas logowania: " + ex.Message);
                }
            }
            catch
            {
            }
        }

        public static Boolean CreateLog()
        {
            Boolean vrlResult = false;
            // Registering a source needs sufficient rights. Any exception, including the one
            // thrown when the source already exists, makes this return false.
            try
            {
                //Tworzy log w Event Viewerze, jeżeli log o takiej nazwie już istniał,
                //wyrzucany jest wyjątek.
                System.Diagnostics.EventLog.CreateEventSource("inMobilusService", "inMobilus");
                vrlResult = true;
            }
            catch
            {
                vrlResult = false;
            }
            return vrlResult;
        }

        public static void WriteToEventLog(String vrpEntry)
        {
            using (EventLog myLog = new EventLog())
            {
                try
                {
                    // If the check or the write throws, the catch retries with a "LogError: "
                    // prefix. An exception there leaves this method; inside LogError, it ends in
                    // the outer empty catch.
                    if (!EventLog.SourceExists("inMobilusService"))
                    {
                        CreateLog();
                    }
                    myLog.Source = "inMobilusService";
                    myLog.WriteEntry(vrpEntry, EventLogEntryType.Error);
                }
                catch
                {
                    myLog.Source = "inMobilusService";
                    myLog.WriteEntry("LogError: " + vrpEntry, EventLogEntryType.Error);
                }
            }
        }

        public static Hashtable ErrorToHashtable(Exception vrpEx, bool vrpUnhandled)
        {
            try
            {
                Hashtable vrlLogTable = new Hashtable();

                String className = vrpEx.GetType().Name;
                if (String.IsNullOrEmpty(className))
                    className = String.Empty;
                vrlLogTable.Add("className", className);

                // Reads the version from the executable file in the base directory. If that file
                // is missing, the exception is rethrown, LogError's inner catch records it, and no
                // report is sent.
                vrlLogTable.Add("version", System.Reflection.AssemblyName.GetAssemblyName(AppDomain.CurrentDomain.BaseDirectory + @"telsaVan.exe").Version.ToString());

                String when;
                if (vrpEx.TargetSite != null)
                    when = vrpEx.TargetSite.ToString();
                else
                    when = String.Empty;
                vrlLogTable.Add("when", when);

                // Stored as the text "True" or "False" rather than as a bool.
                vrlLogTable.Add("unhandled", Convert.ToString(vrpUnhandled));
                vrlLogTable.Add("error", vrpEx.Message);
                // innerEx is present only when there is an inner exception, as an empty string if
                // its message is empty. data is added only when a stack trace exists, so readers
                // must expect either key to be absent.
                if (vrpEx.InnerException != null)
                {
                    if (!String.IsNullOrEmpty(vrpEx.InnerException.Message))
                    {
                        vrlLogTable.Add("innerEx", vrpEx.InnerException.Message);
                    }
                    else
                    {
                        vrlLogTable.Add("innerEx", "");
                    }
                }
                if (!String.IsNullOrEmpty(vrpEx.StackTrace))
                    vrlLogTable.Add("data", vrpEx.StackTrace);

                return vrlLogTable;
            }
            catch
            {
                throw;
            }
        }
    }
}
