/*
 * Lists installed applications by reading the subkeys of two Uninstall registry paths through an
 * injected registry searcher. Each complete entry becomes a Cl_InstalledApp. The work is lazy:
 * nothing touches the registry until the result is enumerated, and each new enumeration reads it
 * again.
 */
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using elmeTia.Utilities.RegistrySearcher;


namespace elmeTia.Utilities.InstalledAppsSearcher
{
    public class Cl_InstalledAppsSearcher : I_InstalledAppsSearcher
    {
        private readonly I_RegistrySearcher vrcRegistrySearcher;

        private const string vrsRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string vrsRegistryKey64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";


        public Cl_InstalledAppsSearcher(I_RegistrySearcher vrpRegistrySearcher)
        {
            this.vrcRegistrySearcher = vrpRegistrySearcher;
        }

        public IEnumerable<Cl_InstalledApp> GetInstalledApps()
        {
            IEnumerable<I_RegistryKey> vrlRegistryKeys = GetRegistryKeys(vrsRegistryKey);
            IEnumerable<I_RegistryKey> vrlRegistryKeys64 = GetRegistryKeys(vrsRegistryKey64);
            // Union enumerates the first path's keys, then the second's, and drops any key equal
            // to one already returned.
            return GetInstalledAppsFromRegistryKeys(vrlRegistryKeys.Union(vrlRegistryKeys64));
        }

        private IEnumerable<Cl_InstalledApp> GetInstalledAppsFromRegistryKeys(IEnumerable<I_RegistryKey> vrpRegistryKeys)
        {
            foreach (var vrlRegistryKey in vrpRegistryKeys)
            {
                var vrlDisplayName = vrlRegistryKey.GetValue(@"DisplayName");
                var vrlDisplayVersion = vrlRegistryKey.GetValue(@"DisplayVersion"); 
                var vrlEstimatedSize = vrlRegistryKey.GetValue(@"EstimatedSize");
                var vrlPublisher = vrlRegistryKey.GetValue(@"Publisher");
                var vrlInstallLocation = vrlRegistryKey.GetValue(@"InstallLocation");

                // An entry missing any of the five values is skipped silently, so an app without,
                // say, EstimatedSize never appears.
                if (vrlDisplayName != null && vrlDisplayVersion != null && vrlEstimatedSize != null&& vrlPublisher != null && vrlInstallLocation != null)
                {
                    Cl_InstalledApp vrlApp = new Cl_InstalledApp(vrlDisplayName, vrlDisplayVersion, vrlEstimatedSize, vrlPublisher, vrlInstallLocation);

                    yield return vrlApp;
                }
            }
        }

        private IEnumerable<I_RegistryKey> GetRegistryKeys(string vrpRegistryKey)
        {
            // Because this is an iterator, the searcher call is deferred until the sequence is
            // enumerated.
            foreach (var vrlSubKeyName in vrcRegistrySearcher.GetSubkeyNames(vrpRegistryKey))
            {
                yield return vrlSubKeyName;
            }
        }
    }
}
