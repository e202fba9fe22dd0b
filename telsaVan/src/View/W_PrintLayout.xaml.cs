/*
 * Lets the user split print layouts between an available list and a chosen list for one user, then
 * saves the difference. The constructor resolves the user id, binds both list views to the two
 * collections and fills them through FillForm. Each control's PuId marks an existing user-layout
 * link: FillForm sets it on the layouts the user already has, and it stays 0 on the rest. On OK,
 * chosen items with PuId 0 are added and available items with a non-zero PuId are deleted, so only
 * the changes are written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Utilities;

namespace telsaVan.View
{
    public partial class W_PrintLayout : Window
    {
        #region variables
        ObservableCollection<UC_PrintLayout> vrcAvailable;
        ObservableCollection<UC_PrintLayout> vrcChoosen;
        int vrcUserId;
        #endregion

        #region initialization
        public W_PrintLayout(int vrpId, short vrpType, string vrpUserName)
        {
            InitializeComponent();
            txtDialogHeader.Text = vrpUserName;
            vrcAvailable = new ObservableCollection<UC_PrintLayout>();
            vrcChoosen = new ObservableCollection<UC_PrintLayout>();
            // When vrpType is 1, vrpId is already the user id; any other value looks up the user
            // id that belongs to vrpId.
            if (vrpType == 1) { vrcUserId = vrpId; }
            else { vrcUserId = ClM_PrintLayout.UserIdGet(vrpId); }
            List<ClE_PrintLayout> vrlUserLayouts = ClM_PrintLayout.UserLayoutsList(vrcUserId);
            lsvAvailable.ItemsSource = vrcAvailable;
            lsvChoosen.ItemsSource = vrcChoosen;
            FillForm(vrlUserLayouts);
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Every known layout is first placed in the available list. Each layout the user already
        /// has is then moved to the chosen list with its link id copied to PuId.
        /// </summary>
        internal void FillForm(List<ClE_PrintLayout> vrlChosenLayouts)
        {
            foreach (ClE_PrintLayout vrlPrintLayout in ClM_PrintLayout.PrintLayoutsList())
            {
               UC_PrintLayout vralPrintLayoutControl = new UC_PrintLayout(vrlPrintLayout);
               vrcAvailable.Add(vralPrintLayoutControl);
            }
            if (vrlChosenLayouts.Count > 0) 
            {
                foreach (ClE_PrintLayout vrlUserLayout in vrlChosenLayouts)
                {
                    // First throws InvalidOperationException if the user has a layout whose Id is
                    // not in the full layout list.
                    UC_PrintLayout vratLayout = vrcAvailable.
                                                    First(x => x.LayoutId == vrlUserLayout.Id);
                    vratLayout.PuId = vrlUserLayout.PrintUserId;
                    vrcAvailable.Remove(vratLayout);
                    vrcChoosen.Add(vratLayout);
                }
            }
        }
        #endregion

        #region events
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Where is lazy, so both filters are evaluated inside ConvertToEntity.
                List<ClE_PrintLayout> vratlRemovePrintLayout = ConvertToEntity(
                    vrcAvailable.Where(x => x.PuId != 0));
                // A PuId of 0 in the chosen list means the layout is newly chosen and needs a new
                // link.
                ClM_PrintLayout.AddPrintLayouts(ConvertToEntity(vrcChoosen.
                    Where(x => x.PuId == 0)));
                ClM_PrintLayout.DeletePrintLayouts(vratlRemovePrintLayout);
                // The dialog is modal and owned by this window, so Close runs only after the user
                // dismisses it.
                new W_Dialog(E_DialogType.Info,"Poprawnie zapisano ustawienia.",
                    "Sukces")
                    {Owner = this}.ShowDialog();
                Close();
            }
            catch (Exception ex)
            {
                // On any exception the window stays open, so the user can retry or cancel.
                Cl_Common.DisplayError(ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void brdDeviceLbl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        #endregion

        #region helpers
        /// <summary>
        /// Builds one entity per control, copying PuId to PrintUserId and LayoutId to Id, and
        /// stamps each entity with this window's user id.
        /// </summary>
        internal List<ClE_PrintLayout> ConvertToEntity(
            IEnumerable<UC_PrintLayout> vrpControls)
        {
            List<ClE_PrintLayout> vrlscPrintLayout = new List<ClE_PrintLayout>();
            foreach (UC_PrintLayout vrlControl in vrpControls)
            {
                ClE_PrintLayout vralPrintLayout = new ClE_PrintLayout();
                vralPrintLayout.PrintUserId = vrlControl.PuId;
                vralPrintLayout.Id = vrlControl.LayoutId;
                vralPrintLayout.UserID = vrcUserId;
                vrlscPrintLayout.Add(vralPrintLayout);
            }
            return vrlscPrintLayout;
        }
        #endregion

        private void btnRightArrow_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedItemFromAvailableToChoosen();
        }

        private void btnRightAllArrow_Click(object sender, RoutedEventArgs e)
        {
            // Union puts the already chosen items first and the available ones after them. A new
            // collection replaces the field, so ItemsSource must be assigned again or the list
            // would still show the old one.
            vrcChoosen = new ObservableCollection<UC_PrintLayout>(vrcChoosen.Union(vrcAvailable).ToList());
            vrcAvailable.Clear();
            lsvAvailable.ItemsSource = vrcAvailable;
            lsvChoosen.ItemsSource = vrcChoosen;
        }

        private void btnLeftArrow_Click(object sender, RoutedEventArgs e)
        {
           MoveSelectedItemFromChoosenToAvailable();
        }

        private void btnLeftAllArrow_Click(object sender, RoutedEventArgs e)
        {
            // The mirror of the move-all-right handler: the chosen items come before the formerly
            // available ones in the rebuilt list.
            vrcAvailable = new ObservableCollection<UC_PrintLayout>(vrcChoosen.Union(vrcAvailable).ToList());
            vrcChoosen.Clear();
            lsvAvailable.ItemsSource = vrcAvailable;
            lsvChoosen.ItemsSource = vrcChoosen;
        }

        private void lsvAvailable_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MoveSelectedItemFromAvailableToChoosen();
            Thread.Sleep(100);
        }

        private void lsvChoosen_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MoveSelectedItemFromChoosenToAvailable();
            Thread.Sleep(100);
        }

        /// <summary>
        /// After the move, the selection stays at the same position, clamped to the last item. With
        /// three items and index 2 selected, the new count is 2, so index 1 is selected. An emptied
        /// list gets -1, which clears the selection.
        /// </summary>
        private void MoveSelectedItemFromAvailableToChoosen()
        {
            UC_PrintLayout vrulElement = lsvAvailable.SelectedItem as UC_PrintLayout;
            int vralIndex = lsvAvailable.SelectedIndex;
            if (vrulElement != null)
            {
                vrcChoosen.Add(vrulElement);
                vrcAvailable.Remove(vrulElement);
                if (vralIndex <= vrcAvailable.Count - 1)
                {
                    lsvAvailable.SelectedIndex = vralIndex;
                }
                else
                {
                    lsvAvailable.SelectedIndex = vrcAvailable.Count - 1;
                }
            }
        }

        /// <summary>
        /// Same as the move to the chosen list, in the other direction, with the selection clamped
        /// the same way.
        /// </summary>
        private void MoveSelectedItemFromChoosenToAvailable()
        {
            UC_PrintLayout vrulElement = lsvChoosen.SelectedItem as UC_PrintLayout;
            int vralIndex = lsvChoosen.SelectedIndex;
            if (vrulElement != null)
            {
                vrcAvailable.Add(vrulElement);
                vrcChoosen.Remove(vrulElement);
                if (vralIndex <= vrcChoosen.Count - 1)
                {
                    lsvChoosen.SelectedIndex = vralIndex;
                }
                else
                {
                    lsvChoosen.SelectedIndex = vrcChoosen.Count - 1;
                }
            }
        }
    }
}
