/*
 * Presenter for a single-message view. GetUsers fills the user list and GetMessage loads one
 * message by id; neither catches exceptions.
 */
using telsaVan.Interface;
using telsaVan.Business;
using telsaVan.Entity;

namespace telsaVan.Presenter
{
    class ClP_Message
    {
        private I_Message vrcView;

        public ClP_Message(I_Message vrpView)
        {
            this.vrcView = vrpView;
        }

        public void GetUsers()
        {
            this.vrcView.UsersList = ClM_Message.ListUsers();
        }

        public void GetMessage(int vrpMessageId)
        {
            this.vrcView.Message = ClM_Message.GetMessage(vrpMessageId);
        }

    }
}
