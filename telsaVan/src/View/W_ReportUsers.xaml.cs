/*
 * Lets the user choose which users receive a report by moving UC_ReportUser items between two list
 * views bound to vrcAvailable and vrcChoosen. FillForm loads every user as available, then moves
 * users already linked to the report to the chosen side and stores the link id in RuId. RuId is
 * the marker of a stored link: on OK, available items with a non-zero RuId are deleted and chosen
 * items with RuId 0 are added, so moving a user out and back causes no database change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Utilities;

namespace telsaVan.View
{
    /// <summary>
    /// Logika interakcji dla klasy W_ReportUsers.xaml
    /// </summary>
    public partial class W_ReportUsers : Window
    {
        /// <summary>
        /// Both collections are bound as ItemsSource; the move-all handlers replace them with new
        /// instances and must rebind the list views afterwards.
        /// </summary>
        private ObservableCollection<UC_ReportUser> vrcAvailable; //Users Available
        private ObservableCollection<UC_ReportUser> vrcChoosen; //Users Choosen
        private Int32 vrcReportId; //ReportId

        public W_ReportUsers(int vrpReportId, String vrpname)
        {
            InitializeComponent();
            this.txtDialogHeader.Text = vrpname;
            vrcReportId = vrpReportId;
            vrcAvailable = new ObservableCollection<UC_ReportUser>();
            vrcChoosen = new ObservableCollection<UC_ReportUser>();
            lsvAvailable.ItemsSource = vrcAvailable;
            lsvChoosen.ItemsSource = vrcChoosen;
            FillForm();
        }

        internal void FillForm() 
        {
            // add users from entity 'Users'
            List<ClE_DictionaryObject> vrlUsers = ClM_Report.UsersGet();
            foreach (ClE_DictionaryObject vrlUser in vrlUsers)
            {
                UC_ReportUser vrlRUser = new UC_ReportUser(vrlUser.ObjectId, vrlUser.PrimaryName, 0);
                vrcAvailable.Add(vrlRUser);
            }
          
            //move users from 'Available' to 'Choosen' if already exists in entity 'Report_Users'
            List<ClE_ReportUser> vrlReportUsers = ClM_Report.ReportUsersGet(this.vrcReportId);
            foreach (ClE_ReportUser vrlRpUser in vrlReportUsers)
            {
                // First throws if a stored link names a user missing from UsersGet, and the
                // exception leaves the constructor.
                UC_ReportUser vrlSelected = vrcAvailable.First(x => x.ReportUserId == vrlRpUser.UserId);
                // Keeping the link id marks this item as stored, so btnOK_Click neither adds it
                // again nor misses deleting it when it is moved back.
                vrlSelected.RuId = vrlRpUser.Id;
                this.vrcAvailable.Remove(vrlSelected);
                this.vrcChoosen.Add(vrlSelected);
            }
        
        }
        
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // users to remove from db
                List<ClE_ReportUser> vrlRpUsers = this.ConvertToEntity(this.vrcAvailable.Where(x => x.RuId != 0));

                // add users to db
                List<ClE_ReportUser> vrlNewRp = this.ConvertToEntity(this.vrcChoosen.Where(x => x.RuId == 0));
                // Example: a linked user with RuId 5 moved to Available is deleted, and an
                // unlinked user moved to Choosen with RuId 0 is added. Additions run before
                // deletions; any failure is shown by Cl_Common.DisplayError and the window stays
                // open.
                ClM_Report.AddReports(vrlNewRp);
                ClM_Report.DeleteReports(vrlRpUsers);

                W_Dialog vrlDialog = new W_Dialog(E_DialogType.Info, "Poprawnie zapisano ustawienia.", "Sukces");
                vrlDialog.Owner = this;
                vrlDialog.ShowDialog();
                this.Close();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void brdDeviceLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// ReportUserId becomes UserId, RuId becomes Id, and each entity gets this dialog's report
        /// id.
        /// </summary>
        internal List<ClE_ReportUser> ConvertToEntity(IEnumerable<UC_ReportUser> vrpControls)
        {
            List<ClE_ReportUser> vrlReportUsers = new List<ClE_ReportUser>();

            foreach (UC_ReportUser vrlReportUserControl in vrpControls)
            {
                ClE_ReportUser vrlReportUser = new ClE_ReportUser();
                vrlReportUser.UserId = vrlReportUserControl.ReportUserId;
                vrlReportUser.Id = vrlReportUserControl.RuId;
                vrlReportUser.ReportId = this.vrcReportId;

                vrlReportUsers.Add(vrlReportUser);
            }

            return vrlReportUsers;
        }

        private void btnRightArrow_Click(object sender, RoutedEventArgs e)
        {
            this.MoveSelectedItemFromAvailableToChoosen();
        }

        private void btnRightAllArrow_Click(object sender, RoutedEventArgs e)
        {
            // Union puts chosen items first and drops duplicates; the result is copied into a new
            // collection before Available is cleared, so the moved items survive the Clear.
            vrcChoosen = new ObservableCollection<UC_ReportUser>(this.vrcChoosen.Union(this.vrcAvailable).ToList());
            vrcAvailable.Clear();
            lsvAvailable.ItemsSource = vrcAvailable;
            lsvChoosen.ItemsSource = vrcChoosen;
        }

        private void btnLeftArrow_Click(object sender, RoutedEventArgs e)
        {
            this.MoveSelectedItemFromChoosenToAvailable();
        }

        private void btnLeftAllArrow_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of the move-all-right case: chosen items come first in the rebuilt Available
            // list.
            vrcAvailable = new ObservableCollection<UC_ReportUser>(this.vrcChoosen.Union(this.vrcAvailable).ToList());
            vrcChoosen.Clear();
            lsvAvailable.ItemsSource = vrcAvailable;
            lsvChoosen.ItemsSource = vrcChoosen;
        }

        private void lsvAvailable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.MoveSelectedItemFromAvailableToChoosen();
            // Blocks the UI thread for 100 ms after each double-click move.
            System.Threading.Thread.Sleep(100);
        }

        private void lsvChoosen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.MoveSelectedItemFromChoosenToAvailable();
            System.Threading.Thread.Sleep(100);
        }

        #region MoveSelectedItem
        private void MoveSelectedItemFromAvailableToChoosen()
        {
            UC_ReportUser vrlCurrAvailable = lsvAvailable.SelectedItem as UC_ReportUser;
            // The index is read before removal so the selection can stay at the same position.
            Int32 vrlIndex = lsvAvailable.SelectedIndex;
            if (vrlCurrAvailable != null)
            {
                vrcChoosen.Add(vrlCurrAvailable);
                vrcAvailable.Remove(vrlCurrAvailable);

                // Selects the item that slid into the removed slot, or the new last item; e.g.
                // removing index 2 of 3 leaves 2 items, so index 1 is selected, and an emptied
                // list gets -1, which clears the selection.
                if (vrlIndex <= vrcAvailable.Count - 1)
                   lsvAvailable.SelectedIndex = vrlIndex;
                else
                   lsvAvailable.SelectedIndex = vrcAvailable.Count - 1;
            }
        }

        /// <summary>
        /// Same as MoveSelectedItemFromAvailableToChoosen with the lists swapped; does nothing when
        /// no item is selected.
        /// </summary>
        private void MoveSelectedItemFromChoosenToAvailable()
        {
            UC_ReportUser vrlCurrChoosen = lsvChoosen.SelectedItem as UC_ReportUser;
            Int32 vrlIndex = lsvChoosen.SelectedIndex;
            if (vrlCurrChoosen != null)
            {
                vrcAvailable.Add(vrlCurrChoosen);
                vrcChoosen.Remove(vrlCurrChoosen);

                if (vrlIndex <= vrcChoosen.Count - 1)
                    lsvChoosen.SelectedIndex = vrlIndex;
                else
                    lsvChoosen.SelectedIndex = vrcChoosen.Count - 1;
            }
        }
        #endregion
    }
}
