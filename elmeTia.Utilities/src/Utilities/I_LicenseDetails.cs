using System.Collections.Generic;
using elmeTia.Utilities.MultiSystem.Utilities;

namespace elmeTia.Utilities.Utilities
{
    /// <summary>
    /// A program's licence description: the name written on line 1 of the licence file, the
    /// program's id (keys its settings and registration), its scripts and the ERP it is made for.
    /// </summary>
    public interface I_LicenseDetails
    {
        string LicenseName { get; }

        int ProgramId { get; }

        IEnumerable<string> Scripts { get; }

        E_SystemType System { get; }
    }
}
