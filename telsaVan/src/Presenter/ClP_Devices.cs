/*
 * Presenter that loads the device list into the view and removes a device by id. There is no
 * try/catch, so exceptions go straight to the caller.
 */
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Interface;

namespace telsaVan.Presenter
{
    class ClP_Devices
    {
        private readonly I_Devices vrcView;

        public ClP_Devices(I_Devices vrpView)
        {
            this.vrcView = vrpView;
        }
        public void GetDevicesList()
        {
            this.vrcView.DevicesList = ClM_Devices.GetDevicesList();
        }

        public void RemoveDevice(int vrpDeviceId)
        {
            // The view's list is not refreshed here; call GetDevicesList afterwards to show the
            // change.
            ClM_Devices.RemoveDevice(vrpDeviceId);
        }
    }
}
