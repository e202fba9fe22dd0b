/*
 * Event data that carries one script information string, set once in the constructor.
 */
using System;

namespace elmeTia.Utilities.Scripts
{
    public class Cl_ScriptEventArgs : EventArgs
    {
        public Cl_ScriptEventArgs(string vrpScriptInfo)
        {
            ScriptInfo = vrpScriptInfo;
        }

        public string ScriptInfo { get; private set; }
    }
}
