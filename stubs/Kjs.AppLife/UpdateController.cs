// Stand-in for the outside updater Kjs.AppLife.Update.Controller, which is not available.
// A plain stand-in: it holds the settings its callers (008 HostingService, 011 UC_Dashboard) give it,
// contacts no update feed and never finds an update, so nothing is downloaded or applied.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Kjs.AppLife.Update.Controller
{
    public enum UpdateElevationType
    {
        Admin,
        SystemService
    }

    public enum ApplyUpdateOptions
    {
        SystemElevate
    }

    public class UpdateInformation
    {
        public Version Version { get; set; }
    }

    public class AvailableUpdateCollection : ReadOnlyCollection<UpdateInformation>
    {
        public AvailableUpdateCollection(IList<UpdateInformation> vrpList) : base(vrpList)
        {
        }
    }

    public class UpdateController : IDisposable
    {
        public Guid ApplicationId { get; set; }
        public string PublicKeyToken { get; set; }
        public string UpdateLocation { get; set; }
        public string UpdateLocationDomain { get; set; }
        public bool UseHostAssemblyVersion { get; set; }
        public Version Version { get; set; }
        public UpdateElevationType ElevationType { get; set; }
        public AvailableUpdateCollection AvailableUpdates { get; } = new AvailableUpdateCollection(new List<UpdateInformation>());
        public UpdateInformation CurrentUpdate { get; set; }

        /// <summary>Never finds an update.</summary>
        public bool CheckForUpdate()
        {
            return AvailableUpdates.Count > 0;
        }

        public void DownloadUpdate()
        {
            throw new InvalidOperationException("No update was found.");
        }

        public void ApplyUpdate(ApplyUpdateOptions vrpOptions)
        {
            throw new InvalidOperationException("No update was downloaded.");
        }

        public void Dispose()
        {
        }
    }
}
