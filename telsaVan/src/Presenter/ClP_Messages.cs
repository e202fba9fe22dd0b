using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Interface;

namespace telsaVan.Presenter
{
    class ClP_Messages
    {
        private readonly I_Messages vrcView;

        /// <summary>
        /// Inicjalizuje presenter dzienników wiadomości od użytkowników.
        /// </summary>
        /// <param name="vrpView"></param>
        public ClP_Messages(I_Messages vrpView)
        {
            this.vrcView = vrpView;
        }

        /// <summary>
        /// Pobiera z bazy danych słownik dzienników wiadomości od użytkowników.
        /// </summary>
        public void GetMessages()
        {
            // Replaces MessagesList on every call. Exceptions from ClM_Messages are not caught
            // here and reach the caller.
            this.vrcView.MessagesList = ClM_Messages.GetMessages();
        }
    }
}
