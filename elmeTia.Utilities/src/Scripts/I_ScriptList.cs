using System.Collections.Generic;
using elmeTia.Utilities.MultiSystem.Utilities;

namespace elmeTia.Utilities.Scripts
{
    /// <summary>
    /// The ordered scripts of the application frame for the system types that claim the list.
    /// </summary>
    public interface I_ScriptList
    {
        IEnumerable<Cl_AppFrameScript> CommandList();
        IEnumerable<E_SystemType> SystemTypes { get; }
    }
}
