/*
 * Presenter that loads the user list from ClM_Users into the view; exceptions propagate to the
 * caller.
 */
using telsaVan.Business;
using telsaVan.Interface;
using telsaVan.Entity;

namespace telsaVan.Presenter
{
    class ClP_Users
    {
        private readonly I_Users vrcView;

        public ClP_Users(I_Users vrpView) 
        {
            this.vrcView = vrpView;
        }

        public void GetUsers()
        {
            this.vrcView.UsersList = ClM_Users.GetUsersList();
        }
    }
}
