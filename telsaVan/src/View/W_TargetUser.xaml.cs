/*
 * Edits which users are assigned to one target using two list views: users not assigned sit in the
 * available list, and assigned ones sit in the chosen list. The constructor binds both observable
 * collections to the list views and then loads them, so later adds and removes show up on screen.
 * Each item carries a record id, which is zero for users not yet saved to the target. On OK, that
 * id and the list the item ends up in decide which records to add and which to delete.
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
    public partial class W_TargetUser : Window
    {
        #region Fields

        /// <summary>
        /// Users not assigned to the target; an item here with a nonzero TuId was assigned when the
        /// form opened and is deleted on OK.
        /// </summary>
        private ObservableCollection<UC_TargetUser> vrcAvailable;
        /// <summary>
        /// Users assigned to the target; an item here with TuId zero is added on OK.
        /// </summary>
        private ObservableCollection<UC_TargetUser> vrcChoosen;
        /// <summary>
        /// Used to load the existing assignments and stamped onto every entity ConvertToEntity
        /// builds.
        /// </summary>
        private int vrcTargetId;

        #endregion //Fields

        #region Constructor

        public W_TargetUser(int vrpTargetId, string vrpName)
        {
            InitializeComponent();
            txtDialogHeader.Text = vrpName;
            vrcTargetId = vrpTargetId;
            vrcAvailable = new ObservableCollection<UC_TargetUser>();
            vrcChoosen = new ObservableCollection<UC_TargetUser>();

            // Bound before FillForm so the items it adds appear through the collections' change
            // notifications.
            lsvAvailable.ItemsSource = vrcAvailable;
            lsvChoosen.ItemsSource = vrcChoosen;

            FillForm();
        }

        #endregion // Constructor



        #region Methods

        internal void FillForm()
        {
            foreach (var vrlTu in ClM_Target.UsersGet())
            {
                UC_TargetUser vrlUC_TargetUser = new UC_TargetUser(vrlTu.ObjectId, vrlTu.PrimaryName, 0);                
                vrcAvailable.Add(vrlUC_TargetUser);
            }

            // Each existing assignment moves its user's control to the chosen list. First throws
            // if that user is not among UsersGet's results. SecondaryName must convert to an int,
            // which becomes the record id that OK later uses to delete the assignment.
            foreach (var vrlRpUser in ClM_Target.TargetUsersGet(vrcTargetId))
            {
                if (vrlRpUser.ObjectId > 0)
                {
                    UC_TargetUser vrlUC_TargetUser = vrcAvailable.First(x => x.TargetUserId == vrlRpUser.ObjectId);
                    vrlUC_TargetUser.TuId = Convert.ToInt32(vrlRpUser.SecondaryName);
                    vrcAvailable.Remove(vrlUC_TargetUser);
                    vrcChoosen.Add(vrlUC_TargetUser);
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Users who were saved and are still chosen match neither filter, so they produce
                // no call. Any exception leaves the window open and shows the error.
                List<ClE_TargetUser> vrlTuToEdit = ConvertToEntity(vrcAvailable.Where(x => x.TuId != 0));
                ClM_Target.AddTargets(ConvertToEntity(vrcChoosen.Where(x => x.TuId == 0)));
                ClM_Target.DeleteTargets(vrlTuToEdit);
                new W_Dialog(E_DialogType.Info, "Poprawnie zapisano ustawienia.", "Sukces") { Owner = this }.ShowDialog();
                Close();
            }
            catch (Exception vrlEx)
            {
                Cl_Common.DisplayError(vrlEx);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void brdDeviceLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by this element; DragMove needs the left button down,
            // which this event ensures.
            DragMove();
        }

        #region Spare

        internal List<ClE_TargetUser> ConvertToEntity(IEnumerable<UC_TargetUser> vrpControls)
        {
            List<ClE_TargetUser> vrlRes = new List<ClE_TargetUser>();
            foreach (var vrlUc in vrpControls)
            {
                ClE_TargetUser vrlTu = new ClE_TargetUser();
                vrlTu.UserId = vrlUc.TargetUserId;
                // Zero for users not yet saved to the target.
                vrlTu.Id = vrlUc.TuId;
                vrlTu.TargetId = vrcTargetId;

                vrlRes.Add(vrlTu);
            }
            return vrlRes;
        }

        #endregion

        #region SwitchPanes

        private void btnRightArrow_Click(object sender, RoutedEventArgs e)
        {
            MoveSelectedItemFromAvailableToChoosen();
        }

        private void btnRightAllArrow_Click(object sender, RoutedEventArgs e)
        {
            // Union yields a new collection, so the list view must be rebound to it below. Items
            // already chosen come first, followed by the available ones.
            vrcChoosen = new ObservableCollection<UC_TargetUser>(vrcChoosen.Union(vrcAvailable).ToList());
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
            // Same as moving all right, but into a new available collection, which is why both
            // list views are rebound.
            vrcAvailable = new ObservableCollection<UC_TargetUser>(vrcChoosen.Union(vrcAvailable).ToList());
            vrcChoosen.Clear();
            lsvAvailable.ItemsSource = vrcAvailable;
            lsvChoosen.ItemsSource = vrcChoosen;
        }

        private void lsvAvailable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MoveSelectedItemFromAvailableToChoosen();
            // Blocks the UI thread for 100 ms after the move.
            System.Threading.Thread.Sleep(100);
        }

        private void lsvChoosen_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MoveSelectedItemFromChoosenToAvailable();
            System.Threading.Thread.Sleep(100);
        }

        private void MoveSelectedItemFromAvailableToChoosen()
        {
            UC_TargetUser vrlLastSelected = lsvAvailable.SelectedItem as UC_TargetUser;
            // The index is read before removal so the selection stays at the same position. With
            // three items and index 2 selected, removal leaves two, and 2 > 1, so index 1 is
            // selected. When the list empties, -1 clears the selection.
            int vrlLastSelectedIndex = lsvAvailable.SelectedIndex;
            if (vrlLastSelected != null)
            {
                // The moved item is appended to the end of the chosen list.
                vrcChoosen.Add(vrlLastSelected);
                vrcAvailable.Remove(vrlLastSelected);
                if (vrlLastSelectedIndex <= vrcAvailable.Count - 1)
                    lsvAvailable.SelectedIndex = vrlLastSelectedIndex;
                else
                    lsvAvailable.SelectedIndex = vrcAvailable.Count - 1;
            }
        }

        private void MoveSelectedItemFromChoosenToAvailable()
        {
            UC_TargetUser vrlLastSelected = lsvChoosen.SelectedItem as UC_TargetUser;
            // Mirrors the move to the chosen list, keeping the chosen list's selection at the same
            // position.
            int vrlLastSelectedIndex = lsvChoosen.SelectedIndex;
            if (vrlLastSelected != null)
            {
                vrcAvailable.Add(vrlLastSelected);
                vrcChoosen.Remove(vrlLastSelected);
                if (vrlLastSelectedIndex <= vrcChoosen.Count - 1)
                    lsvChoosen.SelectedIndex = vrlLastSelectedIndex;
                else
                    lsvChoosen.SelectedIndex = vrcChoosen.Count - 1;
            }
        }

        #endregion

        #endregion // Methods
    }
}
