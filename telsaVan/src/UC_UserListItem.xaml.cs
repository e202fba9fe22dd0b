/*
 * Shows one user as a list row that holds a fixed user id, and opens modal windows for that user:
 * device settings, app-mode change, print layout and photo export. Deletion and refresh are
 * delegated to the enclosing UC_Users, which is found up the tree of parents, so the row must live
 * inside one. The device windows get a query type, cast to short, that selects what they do.
 * Errors from printing, removal and refresh are shown through Cl_Common.DisplayError instead of
 * being propagated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Utilities;
using telsaVan.View;

namespace telsaVan
{
    public partial class UC_UserListItem : UserControl
    {
        private readonly int vrcUserId= 0;
        public UC_UserListItem(int vrpUserId)
        {
            this.InitializeComponent();            
            this.vrcUserId = vrpUserId;
        }
        public int UserId { get { return vrcUserId; } }        

        private void btnSettings_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Passes the device id and user name as the row currently displays them, together with
            // the settings query type.
            W_DeviceUserItem lvrWin = new W_DeviceUserItem(txtDeviceId.Text,
                                                           txtUserName.Text,
                                                           vrcUserId, 
                                                           (short)Cl_MpBase.E_QueryType.UserDeviceSettings);
            lvrWin.ShowDialog();            
        }

        private void btnPrint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                W_PrintLayout lvrPrintLayout = new W_PrintLayout(vrcUserId, 1, txtUserName.Text);
                // Unlike the settings and app-mode windows, the print window is given the main
                // window as its owner.
                lvrPrintLayout.Owner = Application.Current.MainWindow;
                lvrPrintLayout.ShowDialog();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private void btnDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            W_Dialog lvrDlg = new W_Dialog(E_DialogType.Alert,
                                           "Czy na pewno chcesz usunąć tego użytkownika?" + "\n\r" + "Spowoduje to wyczyszczenie wszystkich danych z nim związanych.",
                                           "Potwierdź usunięcie");
            lvrDlg.ShowDialog();
            // The user is removed only when the confirmation dialog closed with a true result.
            if (lvrDlg.DialogResult.Value)
            {
                try
                {
                    UC_Users lvrUsers = Cl_Common.FindParent<UC_Users>(this);
                    lvrUsers.RemoveUser(this);
                }
                catch (Exception ex)
                {
                    Cl_Common.DisplayError(ex);
                }
            }
        }
        private void btnMPUser_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The app-mode change needs only the user id and query type, so the device id and name
            // are left empty.
            W_DeviceUserItem lvrWin = new W_DeviceUserItem(string.Empty,
                                                           string.Empty,
                                                           vrcUserId, 
                                                           (short)Cl_MpBase.E_QueryType.ChangeAppMode);
            lvrWin.ShowDialog();            
            // The refresh runs after the dialog closes, whatever its result, so the list shows any
            // mode change that was made.
            try
            {
                UC_Users lvrUsers = Cl_Common.FindParent<UC_Users>(this);
                lvrUsers.RefreshUsers();                                
            }
             catch (Exception ex)             
             {
                 Cl_Common.DisplayError(ex);
             }
        }

        private void btnPhotos_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // UserId returns the same value as vrcUserId.
            W_PhotoExport partnerListWin = new W_PhotoExport(UserId);                
            partnerListWin.Owner = Application.Current.MainWindow;
            partnerListWin.ShowDialog();
        }
    }
}
