/*
 * Presenter for the dashboard. GetInformations assigns the loaded figures to the view. ClearBuffer
 * hands the int from ClM_Dashboard.ClearBuffer straight back to the caller without touching the
 * view. Both rethrow failures unchanged.
 */
using telsaVan.Interface;
using telsaVan.Business;

namespace telsaVan.Presenter
{
    class ClP_Dashboard
    {
        private readonly I_Dashboard vrcView;

        public ClP_Dashboard(I_Dashboard vrpView)
        {
            this.vrcView = vrpView;
        }

        public void GetInformations()
        {
            try
            {
                this.vrcView.Informations = ClM_Dashboard.GetInformations();
            }
            catch
            {
                throw;
            }
        }

        public int ClearBuffer()
        {
            try
            {
                return ClM_Dashboard.ClearBuffer();
            }
            catch
            {
                throw;
            }
        }
    }
}
