/*
 * Writes diagnostic text to the Windows event log, but only when the shared LogDiagnostic
 * parameter is true. LogEvent checks that parameter and hands the text to WriteToEventLog.
 * WriteToEventLog registers the event source through CreateLog if it is missing, then splits the
 * text with ChunksUpto into numbered entries of at most 30000 characters each. If any step fails,
 * the whole text is instead written once as a single error entry.
 */
using inMobilus.Common.Parameter.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using MobileBase.Buisness;
using inMobilus.Common.Common;


namespace eltaVio.Utilities
{
    public static class Cl_Diagnostics
    {
        public static void LogEvent(string vrpData, bool vrpDiagnostics)
        {
            if (inMobilusCommon.InMobilusParameters.GetParameterValue<bool>(x => x.LogDiagnostic))
            {
                WriteToEventLog(vrpData);
            }
        }

        private static bool CreateLog()
        {           
            bool returnValue = false;

            try
            {
                // Creating an event source needs administrative rights on Windows; any failure
                // here is turned into a false result instead of an exception.
                EventLog.CreateEventSource("inMobilusService", "inMobilusService");
                returnValue = true;
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        private static void WriteToEventLog(string vrpEntry)
        {            
            using (EventLog vrlEventLog = new EventLog())
            {
                try
                {
                    if (!EventLog.SourceExists("inMobilusService"))
                    {
                        CreateLog();
                    }
                    vrlEventLog.Source = "inMobilusService";

                    // Splitting keeps each entry under the event log's size limit for a single
                    // entry. For example, a 65000-character text becomes "Part 1" and "Part 2" of
                    // 30000 characters each and "Part 3" of 5000.
                    List<string> ser = vrpEntry.ChunksUpto(30000).ToList();
                    int counter = 0;

                    ser.ForEach(x =>
                    {
                        counter++;
                        vrlEventLog.WriteEntry(string.Format("Part {0}: {1}", counter, x), EventLogEntryType.Information);
                    }); 
                }
                catch
                {
                    // The fallback writes the whole, unsplit text as one error entry, so the data
                    // still reaches the log when the chunked writing fails.
                    vrlEventLog.Source = "inMobilusService";
                    vrlEventLog.WriteEntry("LogError: " + vrpEntry, EventLogEntryType.Error);
                }
            }
        }

        private static IEnumerable<String> ChunksUpto(this String str, int maxChunkSize)
        {
            // An empty string yields no pieces, so nothing is written for it.
            for (int i = 0; i < str.Length; i += maxChunkSize)
                yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
        }		
    }
}
