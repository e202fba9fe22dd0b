using System;
using System.Linq;

namespace elmeTia.Utilities.Utilities
{
    /// <summary>
    /// Compares dotted version numbers ("1.25.3.2") part by part; a missing part counts as 0.
    /// </summary>
    public class Cl_ProgramVersionChecker
    {
        /// <summary>
        /// True when the local version is older than the other one, or equal to it when vrpEqualIsOld is set.
        /// </summary>
        public bool IsLocalOldVersion(string vrpLocalVersion, string vrpOtherVersion, bool vrpEqualIsOld)
        {
            int[] vrlLocal = Parse(vrpLocalVersion);
            int[] vrlOther = Parse(vrpOtherVersion);

            for (int i = 0; i < Math.Max(vrlLocal.Length, vrlOther.Length); i++)
            {
                int vrlLocalPart = i < vrlLocal.Length ? vrlLocal[i] : 0;
                int vrlOtherPart = i < vrlOther.Length ? vrlOther[i] : 0;

                if (vrlLocalPart != vrlOtherPart)
                    return vrlLocalPart < vrlOtherPart;
            }

            return vrpEqualIsOld;
        }

        private static int[] Parse(string vrpVersion)
        {
            return (vrpVersion ?? string.Empty).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => Convert.ToInt32(x.Trim()))
                .ToArray();
        }
    }
}
