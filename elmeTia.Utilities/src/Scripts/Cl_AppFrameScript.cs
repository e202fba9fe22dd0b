/*
 * Holds a named script command: the name goes into progress messages and the command text is what
 * gets executed.
 */
using System;

namespace elmeTia.Utilities.Scripts
{
    public class Cl_AppFrameScript
    {
        public Cl_AppFrameScript(String vrpScriptName, String vrpCommand)
        {
            ScriptName = vrpScriptName;
            Command = vrpCommand;
        }
        public String ScriptName { get; set; }
        public String Command { get; set; }
    }
}
