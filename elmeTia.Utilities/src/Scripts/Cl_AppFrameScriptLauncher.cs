/*
 * Runs, in order, each command of the script list that matches the configured system type. All
 * commands go through one Cl_ScriptExecutor over the stored connection string. Each command is
 * wrapped by a BeforeExecutedScript and an AfterExecutedScript event whose message carries the
 * script name. An exception from a command ends the loop, so that command's After event and all
 * later scripts are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using elmeTia.Utilities.MultiSystem.Utilities;

namespace elmeTia.Utilities.Scripts
{
    public class Cl_AppFrameScriptLauncher : I_AppFrameScriptLauncher
    {
        public event EventHandler<Cl_ScriptEventArgs> AfterExecutedScript;

        public event EventHandler<Cl_ScriptEventArgs> BeforeExecutedScript;

        private readonly E_SystemType vrcSystemType;
        private readonly String vrcConnectionString;

        public Cl_AppFrameScriptLauncher(E_SystemType vrpSystemType, String vrpConnectionString)
        {
            vrcSystemType = vrpSystemType;
            vrcConnectionString = vrpConnectionString;
        }

        public void ExecuteAppFrameScripts()
        {
            I_ScriptList AppFrameScripts = GetCurrentLicenseScripts();
            if (AppFrameScripts != null)
            {
                var scriptExecutor = new Cl_ScriptExecutor(vrcConnectionString);
                foreach (Cl_AppFrameScript frameScript in AppFrameScripts.CommandList())
                {
                    if (BeforeExecutedScript != null)
                        BeforeExecutedScript(this, new Cl_ScriptEventArgs(String.Format("Uruchamianie skryptu: {0}", frameScript.ScriptName)));

                    scriptExecutor.ExecuteCommand(frameScript.Command);

                    if (AfterExecutedScript != null)
                        AfterExecutedScript(this, new Cl_ScriptEventArgs(String.Format("Uruchomiono skrypt: {0}", frameScript.ScriptName)));
                }
            }
            else
                throw new ArgumentException("Nie można załadować skryptów dla podanego systemu.");
        }

        public I_ScriptList GetCurrentLicenseScripts()
        {
            // No matching list returns null, which the caller turns into ArgumentException; if
            // both lists match, SingleOrDefault throws InvalidOperationException.
            return GetScriptLists().SingleOrDefault(x => x.SystemTypes.Contains(vrcSystemType));
        }

        private IEnumerable<I_ScriptList> GetScriptLists()
        {
            // New list instances are built on each enumeration.
            yield return new Cl_InsERTScriptList();
            yield return new Cl_NexoScriptList();
        }
    }
}
