/*
 * Lazily lists the subkeys of a key under HKEY_LOCAL_MACHINE and wraps each subkey that opens as
 * an I_RegistryKey.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace elmeTia.Utilities.RegistrySearcher
{
    public class Cl_WindowsRegistrySearcher : I_RegistrySearcher
    {
        public IEnumerable<I_RegistryKey> GetSubkeyNames(string vrpRegistryKey)
        {
            // The parent key stays open until the caller finishes or disposes the enumeration.
            using (RegistryKey _RegistryKey = Registry.LocalMachine.OpenSubKey(vrpRegistryKey))
            {
                // A missing parent key yields an empty sequence rather than an error.
                if (null == _RegistryKey) yield break;

                string[] _SubKeyNames = _RegistryKey.GetSubKeyNames();

                for (int i = 0; i < _SubKeyNames.Length; i++)
                {
                    string _SubKeyName = _SubKeyNames[i];

                    RegistryKey _SubregistryKey = _RegistryKey.OpenSubKey(_SubKeyName);
                    // Subkeys that cannot be opened are skipped, so the result can hold fewer
                    // items than there are subkey names.
                    if (null == _SubregistryKey) continue;

                    yield return new Cl_WindowsRegistryKey(_SubregistryKey);
                }
            }
        }
    }
}
