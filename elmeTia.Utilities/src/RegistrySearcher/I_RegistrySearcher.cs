using System.Collections.Generic;

namespace elmeTia.Utilities.RegistrySearcher
{
    /// <summary>
    /// One registry key's values.
    /// </summary>
    public interface I_RegistryKey
    {
        string GetValue(string vrpName);

        IEnumerable<string> GetValueNames();
    }

    /// <summary>
    /// Lists the subkeys beneath a registry path.
    /// </summary>
    public interface I_RegistrySearcher
    {
        IEnumerable<I_RegistryKey> GetSubkeyNames(string vrpRegistryKey);
    }
}
