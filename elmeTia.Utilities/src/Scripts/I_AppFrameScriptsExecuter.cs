/*
 * Same members as I_AppFrameScriptLauncher: runs the frame scripts and raises events around
 * execution.
 */
using System;

namespace elmeTia.Utilities.Scripts
{
    public interface I_AppFrameScriptsExecuter
    {
        event EventHandler<Cl_ScriptEventArgs> AfterExecutedScript;
        event EventHandler<Cl_ScriptEventArgs> BeforeExecutedScript;

        void ExecuteAppFrameScripts();
    }
}
