/*
 * Builds and refreshes the device list, and deletes devices first on the licence server and then
 * locally. The ClP_Devices presenter is created with this control as its I_Devices view. FillForm
 * reads only vrcDevices, which only the DevicesList setter assigns, and appends one
 * UC_DeviceListItem per entry to lbxDevices. Rows call back into RemoveDevice, GetDevicesList and
 * FillForm through the parent chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Entity;
using telsaVan.Interface;
using telsaVan.Presenter;
using telsaVan.Utilities;

namespace telsaVan
{
    public partial class UC_Devices : UserControl, I_Devices
    {
        private readonly ClP_Devices vrcPresenter;
        /// <summary>
        /// Stays null until DevicesList is set. FillForm throws in its foreach on null, and each
        /// shown caller catches and reports that.
        /// </summary>
        private List<ClE_DeviceUser> vrcDevices;
        public UC_Devices()
        {
            this.InitializeComponent();
            this.vrcPresenter = new ClP_Devices(this);
            try
            {
                this.vrcPresenter.GetDevicesList();
                this.DataContext = this;
                this.FillForm(this.vrcDevices);
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }
        public List<ClE_DeviceUser> DevicesList { set { this.vrcDevices = value; } }
        internal void FillForm(List<ClE_DeviceUser> vrpDevices)
        {
            foreach (ClE_DeviceUser del in vrpDevices)
            {
                UC_DeviceListItem item = new UC_DeviceListItem(del.DeviceId);
                item.DeviceID = del.DeviceGUID;
                // A GUID over 20 characters keeps its first 19 characters and its last one, then
                // gets "(...)". For example, a 36-character GUID loses 16 characters from index
                // 19, which leaves 20 characters plus the suffix.
                if (del.DeviceGUID.Length > 20)
                    item.txtDeviceId.Text = del.DeviceGUID.Remove(19, del.DeviceGUID.Length - 20) + "(...)";
                else
                    item.txtDeviceId.Text = del.DeviceGUID;
                item.txtDeviceName.Text = del.DeviceName;
                this.lbxDevices.Items.Add(item);
            }
        }
        /// <summary>
        /// Usuwa urzadzenie mobilne na serwerze licencji.
        /// </summary>
        /// <param name="vrlItem">Zaznaczony element listy (lub dotknietego znacznika).</param>
        internal void RemoveDevice(UC_DeviceListItem vrlItem)
        {
            // The numeric id is used for the local delete, while the server receives the string
            // DeviceID.
            Int32 id = vrlItem.DeviceId;
            try
            {
                Hashtable DeleteResults = Cl_HttpCommunication.SendMessageToServer(new Hashtable() { 
                    { "deviceID", vrlItem.DeviceID },
                    { "licenseKey", Cl_Common.GetLicenceKey() }, 
                    { "method", "serverDeleteDevice" },
                    { "timestamp", Cl_Converter.ConvertDateTimeToLong(DateTime.Now) }
                });
                // A null reply or a true error flag becomes an exception. The local delete and the
                // row removal below therefore run only after the server accepts the request;
                // otherwise the row stays and the message is shown.
                if (DeleteResults != null)
                {
                    if (Convert.ToBoolean(DeleteResults["error"]))
                        throw new Exception(Convert.ToString(DeleteResults["errorMsg"]) + System.Environment.NewLine + Convert.ToString(DeleteResults["data"]));
                }
                else
                {
                    throw new Exception("Niepowodzenie w usuwaniu urządzenia na serwerze licencji.");
                } //else
                ClM_Devices.RemoveDevice(id);
                lbxDevices.Items.Remove(vrlItem);
            }
            catch (Exception e)
            {
                W_Dialog w = new W_Dialog(E_DialogType.Error, e.Message, "Błąd");
                w.ShowDialog();
            }
        } //RemoveDevice()
        #region I_Devices Members
        /// <summary>
        /// Called by a row's settings handler before FillForm, after that handler has cleared
        /// lbxDevices.
        /// </summary>
        public void GetDevicesList()
        {
            try
            {
                this.vrcPresenter.GetDevicesList();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }
        public void FillForm()
        {
            // Uses whatever list DevicesList last stored, so calling it without clearing
            // lbxDevices first duplicates rows.
            this.FillForm(this.vrcDevices);
        }
        #endregion
        private void imgRefesh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The list is cleared before the reload, so a failed reload leaves it empty.
            this.lbxDevices.Items.Clear();
            try
            {
                this.vrcPresenter.GetDevicesList();
                this.FillForm(this.vrcDevices);
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }
    }
}
