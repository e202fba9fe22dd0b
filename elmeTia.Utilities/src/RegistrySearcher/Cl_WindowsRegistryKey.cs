/*
 * Wraps a Windows registry key behind I_RegistryKey, exposing value names and values converted to
 * strings.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace elmeTia.Utilities.RegistrySearcher
{
    public class Cl_WindowsRegistryKey : I_RegistryKey
    {
        private readonly RegistryKey vrcRegistryKey;

        internal Cl_WindowsRegistryKey(RegistryKey vrpRegistryKey)
        {
            vrcRegistryKey = vrpRegistryKey;
        }

        public string GetValue(string vrpName)
        {
            var _Value = vrcRegistryKey.GetValue(vrpName);
            // A missing value gives null instead of throwing, and any other value type is turned
            // into text with ToString.
            if (null == _Value) return null;
            return _Value.ToString();
        }

        public IEnumerable<string> GetValueNames()
        {
            return vrcRegistryKey.GetValueNames();
        }
    }
}
