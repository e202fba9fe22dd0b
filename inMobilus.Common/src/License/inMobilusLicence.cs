/*
 * Supplies fixed license details for the program: its name, program id 28, an empty script list
 * and the del_SYS system type. Every getter returns a constant, so any two instances report the
 * same details.
 */
using elmeTia.Utilities.MultiSystem.Utilities;
using elmeTia.Utilities.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace inMobilus.Common.License
{
    public class inMobilusLicence : I_LicenseDetails
    {
        public string LicenseName
        {
            get
            {
                return "inMobilus";
            }
        }

        public int ProgramId
        {
            get
            {
                return 28;
            }
        }

        public IEnumerable<string> Scripts
        {
            get
            {
                return Enumerable.Empty<string>();
            }
        }

        public E_SystemType System
        {
            get
            {
                return E_SystemType.del_SYS;
            }
        }
    }
}
