/*
 * Presenter for the locations view. It asks ClM_Locations for locations within a date range and
 * for a user list, assigns each result to the view and rethrows failures unchanged.
 */
using System;
using telsaVan.Interface;
using telsaVan.Utilities;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Resources;

namespace telsaVan.Presenter
{
    class ClP_Locations
    {
        private readonly I_Locations vrcView;

        public ClP_Locations(I_Locations vrpView)
        {
            this.vrcView = vrpView;
        }

        public void GetLocations(long vrpDateFrom, long vrpDateTo, String vrpUsers, short vrpDocumentsOnly)
        {
            try
            {
                // All four filters pass through as given: the long dates, the user string and the
                // documents-only flag are neither checked nor converted here.
                this.vrcView.Locations = ClM_Locations.GetLocations(vrpDateFrom, vrpDateTo, vrpUsers, vrpDocumentsOnly);
            }
            catch
            {
                throw;
            }
        }

        public void GetUsersList()
        {
            try
            {
                this.vrcView.Users = ClM_Locations.GetUsers();
            }
            catch
            {
                throw;
            }
        }
    }
}
