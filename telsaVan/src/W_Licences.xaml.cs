/*
 * Shows licence elements, each with the number of user licences that currently use it. Data loads
 * at construction only when CheckUpdatedLicences returns true; otherwise the list stays empty
 * until the update button is pressed. The update button loads refreshed licences and user
 * assignments, and both paths rebuild the list through FillLicences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.View;
using telsaVan.Utilities;

namespace telsaVan
{
    /// <summary>
    /// Interaction logic for W_Licences.xaml
    /// </summary>
    public partial class W_Licences : Window
    {
        /// <summary>
        /// Licence elements shown in the list; each one's Used count is set in place by
        /// FillLicences.
        /// </summary>
        private List<ClE_LicenceElement> vrcLicences;
        /// <summary>
        /// Per-user licence entries, matched to elements by Id when usage is counted.
        /// </summary>
        private List<ClE_LicenceElement> vrcUsersLicences;
        /// <summary>
        /// W_Licences constructor
        /// </summary>
        public W_Licences()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                
                if (ClM_Licences.CheckUpdatedLicences())
                {
                    vrcLicences = ClM_Licences.GetLicence();
                    vrcUsersLicences = ClM_Licences.GetUsersLicences();
                    FillLicences();
                }

            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private void FillLicences()
        {
            // Clearing first lets repeated updates rebuild the list without adding duplicate rows.
            lbxLicElems.Items.Clear();
            if (vrcLicences != null)
            {
                foreach (ClE_LicenceElement vrlElement in vrcLicences)
                {
                    // Counts user entries with the same Id whose UsedStatus is 1 or -1; with
                    // statuses 1, -1, 0 and 2 for one Id, Used becomes 2.
                    int UsedCount = vrcUsersLicences.Count(x => x.Id == vrlElement.Id && Math.Abs(x.UsedStatus) == 1);
                    vrlElement.Used = UsedCount;
                    lbxLicElems.Items.Add(new UC_LicenceElement(vrlElement));
                }
            }
        }
        #region MouseEvents
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The update replaces both lists before FillLicences runs, so the counts always
                // come from the data just loaded.
                vrcLicences = ClM_Licences.RefreshLicencesNew();
                vrcUsersLicences = ClM_Licences.GetUsersLicences();
                FillLicences();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }

        private void brdLicenceLbl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        #endregion
    }
}
