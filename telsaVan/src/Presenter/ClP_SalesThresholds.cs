using telsaVan.Business;
using telsaVan.Interface;

namespace telsaVan.Presenter
{
    public class ClP_SalesThresholds
    {
        private readonly I_SalesThresholds vrcView;

        /// <summary>
        /// Inicjalizuje presenter progów sprzedaży.
        /// </summary>
        /// <param name="vrpView"></param>
        public ClP_SalesThresholds(I_SalesThresholds vrpView)
        {
            this.vrcView = vrpView;
        }

        /// <summary>
        /// Pobiera z bazy danych listę użytkowników, którzy mają przypisany dany próg.
        /// Identyfikator progu jest użyty z poziomu widoku.
        /// </summary>
        public void GetUsersList()
        {
            try
            {
                // TargetId is read from the view at call time, so the view must set it before this
                // runs; the result depends entirely on that id.
                this.vrcView.UsersList = ClM_Target.TargetUsersGet(vrcView.TargetId);
            }
            catch
            {
                throw;
            }
        }

    }
}
