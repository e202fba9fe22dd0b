/*
 * Shows one row of the device list: it keeps the device's numeric id and offers print, settings
 * and delete actions. UC_Devices creates the row, fills its text boxes and the string DeviceID,
 * and adds it to its ListBox. The settings and delete handlers climb the fixed parent chain
 * ListBox, Canvas, Border, Grid to reach that UC_Devices, then reload the list or remove this row
 * through it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Utilities;
using telsaVan.View;

namespace telsaVan
{
    public partial class UC_DeviceListItem : UserControl
    {
        /// <summary>
        /// Numeric device id, set only by the constructor. It is passed to the print and settings
        /// windows, and UC_Devices.RemoveDevice reads it for the local delete.
        /// </summary>
        private readonly int vrcDeviceId;
        public UC_DeviceListItem(int vrpDevId)
        {
            this.InitializeComponent();
            this.vrcDeviceId = vrpDevId;
        }
        public int DeviceId
        {
            get { return this.vrcDeviceId; }
        }
        private void btnPrint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // An empty name box means no user is linked to the device, so an info dialog is shown
            // instead of the print window.
            if(!String.IsNullOrEmpty(this.txtDeviceName.Text))
            {
                try
                {
                    W_PrintLayout w = new W_PrintLayout(this.vrcDeviceId, 2, this.txtDeviceName.Text);
                    w.Owner = Application.Current.MainWindow;
                    w.ShowDialog();
                }
                catch (Exception ex)
                {
                    Cl_Common.DisplayError(ex);
                }
            }
            else
            {
                W_Dialog w = new W_Dialog(E_DialogType.Info, "Wybrane urządzenie nie ma jeszcze przypisanego użytkownika.", "Brak użytkownika");
                w.ShowDialog();
            }
        }
        private void btnSettings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            W_DeviceUserItem w = new W_DeviceUserItem(this.txtDeviceId.Text, this.txtDeviceName.Text, this.vrcDeviceId, 1);
            // The list is reloaded after the window closes, whatever its result.
            w.ShowDialog();
            try
            {
                // This works only while the row sits directly in a ListBox nested as Canvas,
                // Border, Grid inside UC_Devices; any other nesting fails a cast and shows the
                // dialog below. The list is cleared before the refill because FillForm only
                // appends rows.
                UC_Devices par = (UC_Devices)((Grid)((Border)((Canvas)((ListBox)this.Parent).Parent).Parent).Parent).Parent;
                par.lbxDevices.Items.Clear();
                par.GetDevicesList();
                par.FillForm();
            }
            catch (InvalidCastException)
            {
                W_Dialog wm = new W_Dialog(E_DialogType.Error, "Nieprawidłowe zagnieżdżenie elementów.\n\rZa dużo/mało rodziców\n\rPatrz: UC_DeviceListItem.xaml.cs, linia ~68.", "Błąd");
                wm.ShowDialog();
            }
            catch (Exception ex)
            {
                W_Dialog wm = new W_Dialog(E_DialogType.Error, ex.Message, "Błąd");
                wm.ShowDialog();
            }
        }
        private void btnDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            W_Dialog w = new W_Dialog(E_DialogType.Alert, "Czy na pewno chcesz usunąć to urządzenie?\n\rSpowoduje to wyczyszczenie wszystkich danych z nim związanych.", "Potwierdź usunięcie");
            w.ShowDialog();
            // Only a true result, set by the Alert dialog's Confirm button, goes on to the server
            // delete.
            if (w.DialogResult.Value)
            {
                try
                {
                    UC_Devices par = (UC_Devices)((Grid)((Border)((Canvas)((ListBox)this.Parent).Parent).Parent).Parent).Parent;
                    par.RemoveDevice(this);
                }
                catch (InvalidCastException)
                {
                    W_Dialog wm = new W_Dialog(E_DialogType.Error, "Nieprawidłowe zagnieżdżenie elementów.\n\rZa dużo/mało rodziców\n\rPatrz: UC_DeviceListItem.xaml.cs, linia ~101.", "Błąd");
                    wm.ShowDialog();
                }
            }
        }
        /// <summary>
        /// String id kept apart from DeviceId. UC_Devices sets it to the device GUID, and
        /// RemoveDevice sends it to the server as deviceID.
        /// </summary>
        public String DeviceID { get; set; }
    }
}
