/*
 * Presenter for the device and user edit view. It loads one record into the view's
 * DeviceInformation and loads lookup collections into separate view properties. Each method
 * assigns results straight to the view and rethrows failures unchanged.
 */
using System.Collections.ObjectModel;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Interface;

namespace telsaVan.Presenter
{
    class ClP_DeviceUserItem
    {
        private readonly I_DeviceUserItem vrcView;

        public ClP_DeviceUserItem(I_DeviceUserItem vrpView)
        {
            this.vrcView = vrpView;
        }
        public void GetDeviceInformation(int vrpDeviceId)
        {
            try
            {
                this.vrcView.DeviceInformation = ClM_DeviceUserItem.GetDeviceInformation(vrpDeviceId);
            }
            catch
            {
                throw;
            }
        }

        public void GetUserInformation(int vrpUserId)
        {
            try
            {
                // Fills the same DeviceInformation property as GetDeviceInformation, so user data
                // replaces any device data shown before.
                this.vrcView.DeviceInformation = ClM_DeviceUserItem.GetUserInformations(vrpUserId);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda pobiera słowniki i przekazuje je do widoku
        /// </summary>
        public void GetDictionaries()
        {
            try
            {
                //Warehouses
                this.vrcView.WarehousesDictionary = ClM_DeviceUserItem.GetWarehouses();
                // The loads run one after another. If one throws, the properties set before it
                // keep their new values and the later ones are left as they were.
                this.vrcView.CustomerProfilingDictionary = ClM_DeviceUserItem.GetCustomers();
                this.vrcView.ProductProfilingDictionary = ClM_DeviceUserItem.GetProducts();
                this.vrcView.SubiektUsersDictionary = ClM_DeviceUserItem.GetSubiektUsers();
                this.vrcView.inMobilusUsersDictionary = ClM_DeviceUserItem.GetinMobilusUsers();
                this.vrcView.DevicesDictionary = ClM_DeviceUserItem.GetDevices();
                this.vrcView.PriceLevelsDictionary = ClM_DeviceUserItem.GetPriceLevels();
                this.vrcView.CashRegisters = ClM_DeviceUserItem.GetCashRegisters();
                this.vrcView.OnLinePriceLevelsDictionary = ClM_DeviceUserItem.GetOnLinePriceLevels();
                this.vrcView.SingleCustomers = ClM_DeviceUserItem.GetSingleCustomers();

                // The collection is created only when it is missing, so calling GetDictionaries
                // again keeps the registers the view already holds instead of clearing them.
                if (vrcView.AvailableCashRegistersDictionary == null)
                {
                    vrcView.AvailableCashRegistersDictionary = new ObservableCollection<ClE_DictionaryObject> {  };
                }
            }
            catch
            {
                throw;
            }
        }


    }
}
