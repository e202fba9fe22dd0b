/*
 * A WPF window for creating a new report or editing an existing one, with the same form used for
 * both. The window's properties read and write its text boxes and pattern combo, and the
 * ClM_EditReport manager, created with this window, works through them. A report id of 0 means a
 * new report; any other id is loaded through the manager, and the X key and label fields are then
 * shown or hidden to suit the loaded pattern type. Saving runs only after both manager checks
 * pass. It stores the report first, and stores filters and values only under a nonzero id returned
 * by that save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using telsaVan.Interface;
using telsaVan.Business;
using telsaVan.Utilities;

namespace telsaVan.View
{
    public partial class W_AddOrEditReport : Window, I_AddOrEditReport
    {
        /// <summary>
        /// The manager is created with this window, and every load, validation and save in this
        /// form goes through it.
        /// </summary>
        private ClM_EditReport vrcManager;
        /// <summary>
        /// Holds 0 for a new report or the id being edited. It decides the save mode and is exposed
        /// read-only through ReportID.
        /// </summary>
        private int vrcReportId;
        /// <summary>
        /// Set by Save from the id that the report save returns. btnSave_Click checks it to decide
        /// whether to confirm and close.
        /// </summary>
        private bool vrcSaved;

        #region Properties
        public string ReportName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        public string Sql
        {
            get { return txtBoxSQL.Text; }
            set { txtBoxSQL.Text = value; }
        }

        public int PatternType
        {
            // Convert.ToInt32 returns 0 for a null SelectedValue, so an empty selection reads as
            // pattern type 0.
            get { return Convert.ToInt32(cmbPatternType.SelectedValue); }
            set { cmbPatternType.SelectedValue = value; }
        }

        public string ReportFilter
        {
            get { return txtFilter.Text; }
            set { txtFilter.Text = value; }
        }

        public string ReportValue
        {
            get { return txtValues.Text; }
            set { txtValues.Text = value; }
        }

        public string XKey
        {
            get { return txtXKey.Text; }
            set { txtXKey.Text = value; }
        }
        
        public string XLabel
        {
            get { return txtXLabel.Text; }
            set { txtXLabel.Text = value; }
        }

        public int ReportID
        {
            get { return vrcReportId; }
        }

        #endregion

        #region Constructors
        // Constructor With Out Parameters
        public W_AddOrEditReport()
        {
            InitializeComponent();

            // The manager must exist before FillForm in the other constructor, because loading is
            // delegated to it.
            vrcManager = new ClM_EditReport(this);
            this.Owner = Application.Current.MainWindow;
            vrcReportId = 0;
        }

        // Constructor With Parameter - When Data Is Edited
        public W_AddOrEditReport(int vrpReportId)
        {
            InitializeComponent();
            txtAddingReport.Text = "Edycja zestawienia";
            vrcManager = new ClM_EditReport(this);
            this.Owner = Application.Current.MainWindow;
            vrcReportId = vrpReportId;
            FillForm(vrpReportId);
            // Called after loading so the X key and label fields match the loaded pattern type.
            ChangeVisibilityDependentOnPatternType();
        }

        #endregion

        #region Methods
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The && short-circuits, so filters are not validated when the main form check fails.
            if (Validate())
            {
                Save();
                //display info and close window 
                if (vrcSaved)
                {
                    W_Dialog newDialog = new W_Dialog(E_DialogType.Info, "Poprawnie zapisano zestawienie do bazy danych.", "Komunikat");
                    newDialog.ShowDialog();
                    this.Close();
                }

            }
        }

        private void cmbPatternType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ChangeVisibilityDependentOnPatternType();
        }

        private void vruMainBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void ChangeVisibilityDependentOnPatternType()
        {
            // With nothing selected, visibility is left as it is.
            if (cmbPatternType.SelectedValue != null)
            {
                // SelectedValue is formatted and parsed, so any numeric value type compares
                // correctly. Pattern types 3 and 4 show the X inputs; for example, type 2 hides
                // them.
                if (
                    int.Parse(string.Format("{0}", cmbPatternType.SelectedValue)) == 3 ||
                    int.Parse(string.Format("{0}", cmbPatternType.SelectedValue)) == 4
                   )
                {
                    lblXKey.Visibility = Visibility.Visible;
                    txtXKey.Visibility = Visibility.Visible;
                    lblXLabel.Visibility = Visibility.Visible;
                    txtXLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the controls' layout space, so the form does not shift when
                    // they toggle.
                    lblXKey.Visibility = Visibility.Hidden;
                    txtXKey.Visibility = Visibility.Hidden;
                    lblXLabel.Visibility = Visibility.Hidden;
                    txtXLabel.Visibility = Visibility.Hidden;
                    // Clearing the fields makes XKey and XLabel read empty, so hidden values are
                    // not saved with other pattern types.
                    txtXKey.Text = string.Empty;
                    txtXLabel.Text = string.Empty;
                }
            }
        }

        public bool Validate()
        {
            return (vrcManager.ValidateForm() && vrcManager.ValidateFilters());
        }

        public void Save()
        {
            // Mode is 0 when there is no report id and 1 when an existing report is edited.
            int mode = 0;
            if (vrcReportId == 0)
                mode = 0;
            else
                mode = 1;

            int newReportID = vrcManager.SaveReportToDatabase(vrcReportId, mode);
            // A returned id of 0 counts as a failed save.
            vrcSaved = newReportID != 0;
            if (newReportID != 0)
            {
                // Filters and values are stored under the id returned by the report save, not
                // under vrcReportId.
                vrcManager.SaveReportFilterToDataBase(newReportID);
                vrcManager.SaveReportValuesToDatabase(newReportID);
            }
        }

        public void FillForm(int vrpReportId)
        {
            // Report, filters and values are each fetched by the same id, in this order.
            vrcManager.GetReportFromDataBase(vrpReportId);
            vrcManager.GetReportFilterFromDatabase(vrpReportId);
            vrcManager.GetReportValueFromDatabase(vrpReportId);
        }
        #endregion
    }
}
