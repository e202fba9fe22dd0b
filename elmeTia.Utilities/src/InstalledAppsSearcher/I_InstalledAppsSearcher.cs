/*
 * A searcher returns the installed programs as Cl_InstalledApp values, each carrying five strings
 * set in its constructor and read-only from outside.
 */
using System.Collections.Generic;

namespace elmeTia.Utilities.InstalledAppsSearcher
{
    public interface I_InstalledAppsSearcher
    {
        IEnumerable<Cl_InstalledApp> GetInstalledApps();
    }

    /// <summary>
    /// A program listed as installed, as its uninstall key describes it.
    /// </summary>
    public class Cl_InstalledApp
    {
        /// <summary>
        /// Takes the five values in the order the properties are declared.
        /// </summary>
        public Cl_InstalledApp(string vrpDisplayName, string vrpDisplayVersion, string vrpEstimatedSize, string vrpPublisher, string vrpInstallLocation)
        {
            DisplayName = vrpDisplayName;
            DisplayVersion = vrpDisplayVersion;
            EstimatedSize = vrpEstimatedSize;
            Publisher = vrpPublisher;
            InstallLocation = vrpInstallLocation;
        }

        public string DisplayName { get; private set; }

        public string DisplayVersion { get; private set; }

        /// <summary>
        /// Kept as text like the other values; callers convert it if they need a number.
        /// </summary>
        public string EstimatedSize { get; private set; }

        public string Publisher { get; private set; }

        public string InstallLocation { get; private set; }
    }
}
