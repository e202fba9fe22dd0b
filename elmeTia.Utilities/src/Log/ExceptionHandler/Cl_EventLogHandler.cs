/*
 * The source name comes from I_Common or Cl_ProgramName; HandleException registers that source on
 * first use, then writes the exception's ToString() as an Error entry.
 */
using System;
using System.Diagnostics;
using elmeTia.Utilities.Utilities;

namespace elmeTia.Utilities.Log.ExceptionHandler
{
    /// <summary>
    /// Writes handled exceptions to the Windows Application event log under the program's name.
    /// </summary>
    public class Cl_EventLogHandler
    {
        private readonly string vrcSource;

        public Cl_EventLogHandler(I_Common vrpCommon)
        {
            vrcSource = vrpCommon.ProgramName;
        }

        public Cl_EventLogHandler(Cl_ProgramName vrpProgramName)
        {
            vrcSource = vrpProgramName.ProgramName;
        }

        public void HandleException(Exception vrpException)
        {
            // Checking for and creating a source can require administrator rights; without them
            // these calls throw instead of logging.
            if (!EventLog.SourceExists(vrcSource))
            {
                EventLog.CreateEventSource(vrcSource, "Application");
            }

            EventLog.WriteEntry(vrcSource, vrpException.ToString(), EventLogEntryType.Error);
        }
    }
}
